// Stand-in for Blazor.Bootstrap's Button, which is not served here: a plain button element that
// takes every parameter it is given (class, onclick and the rest) as an attribute.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BlazorBootstrap
{
    public class Button : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddMultipleAttributes(2, Attributes);
            builder.AddContent(3, ChildContent);
            builder.CloseElement();
        }
    }
}
