/*
 * Fits an orthographic camera to a 10.8-unit width and shakes its transform on request. While
 * shaking, each Update swaps the previous random XY offset for a new one and lowers the intensity;
 * StopShake removes the last offset so the camera returns to where it was.
 */
using UnityEngine;

public class MainCamera : Singleton<MainCamera>
{
    public const int SCREEN_WIDTH_PIXELS = 1080;
    public const int PIXELS_PER_UNIT = 100;

    public Camera camera;

    public bool isShaking { get; protected set; }
    protected float shakeDecay;
    protected float shakeIntensity;
    protected Vector3 currentShakeVector;

    /// <summary>
    /// Example: a 9:16 portrait screen has aspect 0.5625, giving 10.8 / 0.5625 * 0.5 = 9.6.
    /// </summary>
    void Awake()
    {
        //	1080(pixels)/ 100(pixels / unit) / (camera aspect) * 0.5;
        camera.orthographicSize = 10.8f / camera.aspect * 0.5f;
    }

    void Update()
    {
        if (isShaking)
        {
            if (shakeIntensity > 0)
            {
                // Removing the old offset first keeps offsets from piling up; decay is applied per
                // frame, so the shake's length depends on frame rate.
                transform.position -= currentShakeVector;
                currentShakeVector = UnityEngine.Random.insideUnitSphere * shakeIntensity;
                currentShakeVector.z = 0f;
                transform.position += currentShakeVector;
                shakeIntensity -= shakeDecay;
            }
            else
            {
                StopShake();
            }
        }	
	}

    public void ShakeCamera(float iShakeIntensity, float iShakeDecay)
    {
        // A shake started during another keeps the current offset so it can still be removed
        // later.
        if (!isShaking)
        {
            currentShakeVector = Vector3.zero;
        }
        shakeIntensity = iShakeIntensity;
        shakeDecay = iShakeDecay;
        isShaking = true;
    }
    
    public void StopShake()
    {
        isShaking = false;
        transform.position -= currentShakeVector;
        currentShakeVector = Vector3.zero;
        shakeIntensity = 0f;
        shakeDecay = 1f;
    }
}
