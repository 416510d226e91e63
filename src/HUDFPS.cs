using UnityEngine;
using UnityEngine.UI;

public class HUDFPS: MonoBehaviour
{
	public float updateInterval = 0.5f;
	public Text FPSText;
	
	private float accum   = 0; // FPS accumulated over the interval
	private int   frames  = 0; // Frames drawn over the interval
	private float timeleft; // Left time for current interval
	
	void  Start()
	{
		timeleft = updateInterval;  
	}
	
	void  Update()
	{
		timeleft -= Time.deltaTime;
		// Adds one frame's rate scaled by timeScale; averaging these rates is not the same as
		// frames divided by elapsed time.
		accum += Time.timeScale/Time.deltaTime;
		++frames;
		
		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0 )
		{
			// display two fractional digits (f2 format)
			float fps = accum/frames;
			string format = System.String.Format("{0:F2} FPS",fps);
			FPSText.text = format;
			
			// Restarts from the full interval, so time that ran past zero is dropped.
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
