// Stand-in for Blazor.Bootstrap's toast types, which are not served here: only the members the pages use.
namespace BlazorBootstrap
{
    public enum ToastType
    {
        Success,
        Danger
    }

    public enum ToastsPlacement
    {
        TopRight
    }

    public class ToastMessage
    {
        public string Title { get; set; }
        public ToastType Type { get; set; }
        public string Message { get; set; }
        public bool AutoHide { get; set; }
    }
}
