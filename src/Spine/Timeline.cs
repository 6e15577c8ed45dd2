namespace Spine {
	/// <summary>The interface for all timelines.</summary>
	public interface Timeline {
		/// <summary>Sets the value(s) for the specified time.</summary>
		void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha);
	}
}
