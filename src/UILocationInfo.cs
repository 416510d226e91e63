/*
 * Holds the shown and hidden positions and tween settings for a UI element and, at start, records
 * whether it already sits at its shown position.
 */
using UnityEngine;

public class UILocationInfo : MonoBehaviour {
	public float delay;
	public RectTransform rectTransform;
	public bool isIn;	
	public Vector3 Pos_IN = Vector3.zero;
	public Vector3 Pos_OUT = Vector3.zero;
		
	public LeanTweenType InAnimationType = LeanTweenType.easeSpring;
	public LeanTweenType OutAnimationType = LeanTweenType.easeSpring;
	public float animDuration = 0.5f;
	
	void Awake()
	{
		// Replaces any value set in the inspector with this object's own RectTransform, which is
		// null when it has none.
		this.rectTransform = this.GetComponent<RectTransform>();
	}
	
	// Use this for initialization
	void Start () {
		if (this.rectTransform != null)
		{
			// Compares in 2D only, dropping Pos_IN's z; Unity's Vector2 equality tolerates tiny
			// float differences.
			this.isIn = this.rectTransform.anchoredPosition == (Vector2)this.Pos_IN;
		}
		else
		{
			// Without a RectTransform the local position is compared the same way, also ignoring
			// z.
			this.isIn = (Vector2)this.transform.localPosition == (Vector2)this.Pos_IN;
		}
	}
}
