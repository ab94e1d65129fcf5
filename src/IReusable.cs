/// <summary>
/// An object that a pool hands out again; Reset clears it for the next use.
/// </summary>
public interface IReusable {
	void Reset();
}
