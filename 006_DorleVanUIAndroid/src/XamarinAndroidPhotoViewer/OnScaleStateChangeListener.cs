namespace XamarinAndroidPhotoViewer
{
	/// <summary>
	/// Define the action to take when the scale state of the PhotoView changes.
	/// </summary>
	/// <remarks>This interface has been extracted from the PhotoView Nuget.</remarks>
	public interface OnScaleStateChangeListener
	{
		/// <summary>
		/// Do when you scale begins.
		/// </summary>
		void OnScaleBegin();

		/// <summary>
		/// Do when you scale end.
		/// </summary>
		void OnScaleEnd();
	}
}
