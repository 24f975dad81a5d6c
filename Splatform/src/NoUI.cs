namespace Splatform
{
    /// <summary>
    ///     This implementation of IUIProvider will always report that all UI implementations are not implemented. This
    ///     implementation is appropriate for platforms that have no system UI, such as Windows.
    /// </summary>
    public class NoUI : IUIProvider
    {
    }
}
