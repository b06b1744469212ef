// Stand-in for ReactiveUI.Fody.Helpers' attributes (package not served). [Reactive] setters are rewritten by
// the weaver in Weaver/ (<ReactiveUI /> in FodyWeavers.xml); [ObservableAsProperty] needs no weaving.
namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// Marks a settable auto-property whose setter raises PropertyChanged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a get-only auto-property filled by ToPropertyEx.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class ObservableAsPropertyAttribute : Attribute
    {
    }
}
