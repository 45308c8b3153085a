/// <summary>
/// Work in progress of one task: callers add the amount of work to do (AddAnonymous) and remove it
/// as it gets done (RemoveAnonymous, Remove). Progress goes from 0 to 1 (exactly 1 when nothing is
/// pending); onChange tells the pending amount, rounded up (0 when all is done).
/// </summary>
public class InProgressObjects {

	/// <summary>
	/// Below this pending amount the work is done (the steps callers remove are float divisions).
	/// </summary>
	private const float PENDING_EPSILON = 0.001f;

	public delegate void OnChange(InProgressObjects inProgress, int count);
	public OnChange onChange;

	private readonly string name;
	private float total;
	private float pending;

	public InProgressObjects(string name) {
		this.name = name;
	}

	/// <summary>
	/// Done part of the work added since the last Reset; 0 while no work was added.
	/// </summary>
	public float Progress {
		get {
			if (total <= 0f) return 0f;
			return 0f == pending ? 1f : (total - pending) / total;
		}
	}

	public void Reset() {
		total = 0f;
		pending = 0f;
	}

	public void AddAnonymous(float amount) {
		total += amount;
		pending += amount;
		Changed();
	}

	public void RemoveAnonymous(float amount) {
		pending -= amount;
		if (pending < PENDING_EPSILON) pending = 0f;
		Changed();
	}

	public void Remove(float amount) {
		RemoveAnonymous(amount);
	}

	private void Changed() {
		Logging.LogVerbose("{0} progress = {1}", name, Progress);
		if (onChange != null) {
			onChange(this, (int)System.Math.Ceiling(pending));
		}
	}
}
