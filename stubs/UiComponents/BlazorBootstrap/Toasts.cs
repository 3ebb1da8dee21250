// Stand-in for Blazor.Bootstrap's Toasts component, which is not served here. It shows every
// message of Messages until it is closed; a message with AutoHide leaves the list by itself.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorBootstrap
{
    public class Toasts : ComponentBase
    {
        private const int AutoHideDelay = 5000;

        private readonly HashSet<ToastMessage> hiding = [];

        [Parameter] public List<ToastMessage> Messages { get; set; } = [];

        [Parameter] public ToastsPlacement Placement { get; set; }

        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        protected override void OnParametersSet()
        {
            foreach (var message in Messages.Where(m => m.AutoHide && !hiding.Contains(m)).ToList())
            {
                hiding.Add(message);
                _ = HideLater(message);
            }
        }

        private async Task HideLater(ToastMessage message)
        {
            await Task.Delay(AutoHideDelay);
            await InvokeAsync(() => Close(message));
        }

        private void Close(ToastMessage message)
        {
            Messages.Remove(message);
            hiding.Remove(message);
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddMultipleAttributes(1, Attributes);
            // Placement only becomes a data-placement attribute here, and the fixed style below
            // always pins the toasts to the top right, whereas Blazor.Bootstrap's Toasts positions
            // its container from the Placement value.
            builder.AddAttribute(2, "data-placement", Placement.ToString());
            builder.AddAttribute(3, "style", "position: fixed; top: 1rem; right: 1rem; z-index: 6000; max-width: 24rem;");
            foreach (var message in Messages)
            {
                builder.OpenElement(4, "div");
                builder.SetKey(message);
                builder.AddAttribute(5, "class", "toast toast-" + message.Type.ToString().ToLowerInvariant());
                builder.AddAttribute(6, "role", "alert");
                builder.AddAttribute(7, "style", "margin-bottom: .5rem; padding: .75rem; border-radius: .25rem; background: "
                    + (message.Type == ToastType.Success ? "#d1e7dd" : "#f8d7da") + ";");
                builder.OpenElement(8, "strong");
                builder.AddContent(9, message.Title);
                builder.CloseElement();
                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "type", "button");
                builder.AddAttribute(12, "class", "btn-close");
                builder.AddAttribute(13, "aria-label", "Fechar");
                builder.AddAttribute(14, "style", "float: right;");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(message)));
                builder.AddContent(16, "×");
                builder.CloseElement();
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "toast-body");
                builder.AddContent(19, message.Message);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
