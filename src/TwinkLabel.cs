using UnityEngine;

public class TwinkLabel : MonoBehaviour {
	public float Speed;
	private UIWidget twinkTarget;
	// Use this for initialization
	void Start () {
		twinkTarget = GetComponent<UIWidget>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(twinkTarget != null)
		{
			// Alpha follows the absolute sine of time, so it cycles between 0 and 1 with a period
			// of pi divided by Speed seconds.
			twinkTarget.alpha = Mathf.Abs(Mathf.Sin(Time.time * Speed));
		}
	}
}
