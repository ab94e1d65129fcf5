using UnityEngine;
/// <summary>
/// Very simple class for toggeling the visibility of two objects.
/// </summary>
public class Checkbox : MonoBehaviour
{
	/// <summary>
	/// Object that is visible while <see cref="Checked"/> is false.
	/// </summary>
	public GameObject objectUnchecked;
	
	/// <summary>
	/// Object that is visible while <see cref="Checked"/> is true.
	/// </summary>
	public GameObject objectChecked;
	
	/// <summary>
	/// Serialized so the inspector can set the initial state, which Start applies to both objects.
	/// </summary>
	[UnityEngine.SerializeField]
	private bool m_checked = false;

	/// <summary>
	/// Gets or sets the checked state.
	/// </summary>
	/// <value><c>True</c> if the state of the checkbox is _true_.</value>
	public bool Checked
	{
		get
		{
			return m_checked;
		}
		set
		{
			// Every assignment refreshes both objects, even when the value is unchanged.
			SetChecked(value);
		}
	}
	
	private void Start()
	{
		UpdateState();
	}
	
	private void UpdateState()
	{
		// Either object may be left unassigned; only the assigned ones are toggled.
		if(objectUnchecked != null)
		{
			objectUnchecked.SetActive(!m_checked);
		}
		if(objectChecked != null)
		{
			objectChecked.SetActive(m_checked);
		}
	}

	private void SetChecked(bool value)
	{
		m_checked = value;
		UpdateState();
	}
}
