namespace DorleVan.Contracts.Services.Accessibility
{
    /// <summary>
    /// A plain property, with no change notification offered here.
    /// </summary>
    public interface IAccessibilityService
    {
        /// <returns>Returns true if VoiceOver is running, false otherwise</returns>
        bool IsVoiceOverRunning { get; }
    }
}
