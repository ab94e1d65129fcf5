using UnityEngine;

// Moves this object toward a set position and turns it to face a target over time.

[AddComponentMenu("Camera-Control/Smooth Look At CS")]
public class SmoothLookAt : MonoBehaviour {

	public Transform target;
	private Vector3 mTargetPos;
	public bool targetPosSet;
	
	public float damping = 6.0f;
	public bool smooth = true;
	
	public float minDistance = 10.0f;
	
	public string property = string.Empty; 
	 
	private Color color; 
	
	float alpha = 1.0f;
	
	Transform _myTransform;
	/// <summary>
	/// Setting this also raises targetPosSet; until then LateUpdate never moves the object.
	/// </summary>
	public Vector3 targetPos
	{
		get{return mTargetPos; }
		set 
		{ 
			mTargetPos= value;
			targetPosSet = true;
		}
	}
	void Awake () {
		_myTransform = transform;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () { 
	}

	/// <summary>
	/// LateUpdate runs after every Update, so the target has already moved this frame.
	/// </summary>
	void LateUpdate () {
		
		if(targetPosSet) {
			// With damping 6 at 60 fps the factor is 0.1, so each frame covers a tenth of the
			// remaining gap.
			_myTransform.position  =  Vector3.Lerp(_myTransform.position,  targetPos, Time.deltaTime * damping);
		}
			
		// Early out if we don't have a target
		if (!target)
			return ;

		if (smooth)
		{
			// Look at and dampen the rotation
			Quaternion rotation = Quaternion.LookRotation(target.position - _myTransform.position);
			_myTransform.rotation = Quaternion.Slerp(_myTransform.rotation, rotation, Time.deltaTime * damping);
		}
		else 
		{
			// Just lookat
			_myTransform.rotation = Quaternion.FromToRotation(-Vector3.forward, (new Vector3(target.position.x, target.position.y, target.position.z) - _myTransform.position).normalized); 
			
			float distance = Vector3.Distance(target.position, _myTransform.position);
			
			// Alpha eases toward 0 inside minDistance and back toward 1 outside it, at a rate of 2
			// per second.
			if(distance < minDistance) {
				alpha = Mathf.Lerp(alpha, 0.0f, Time.deltaTime*2);			
			}
			else {
				alpha = Mathf.Lerp(alpha, 1.0f, Time.deltaTime*2);
			}			
		}
	}
}
