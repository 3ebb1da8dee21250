/*
 * Full-screen loading overlay with a rotating icon, shown or hidden through the IsVisible
 * parameter. The style block is emitted on every render, while the overlay markup appears only
 * while the internal visible flag is set. Setting the parameter starts an asynchronous change that
 * shows the overlay at once and hides it only after a delay, and the setter does not wait for that
 * change to finish. The last requested value decides whether a delayed hide still applies.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;

namespace CyraLia.Web.Pages
{
    [Authorize]
    public class SpinnerJu : ComponentBase
    {
        private const string SpinnerStyle = "<style>\r\n\r\n    .loading-container {\r\n        z-index: 5000;\r\n        width: 100vw;\r\n        height: 100vh;\r\n    }\r\n\r\n    .loading-container i {\r\n        color: white;\r\n    }\r\n\r\n    .loading-icon {\r\n        position: fixed;\r\n        top: 30%;\r\n        left: 50%;\r\n        margin-left: -55px; /* Negative half of width. */\r\n    }\r\n\r\n    .loading-overlay {\r\n        position: fixed;\r\n        top: 0;\r\n        left: 0;\r\n        background: rgba(0,0,0,0.8);\r\n        z-index: 4000;\r\n        width: 100%;\r\n        height: 100%;\r\n    }\r\n\r\n    @-webkit-keyframes infiniteRotate {\r\n        0% { -webkit-transform: rotate(0deg); }\r\n        100% { -webkit-transform: rotate(360deg); }\r\n    }\r\n    /* Standard syntax */\r\n    @keyframes infinite-rotate {\r\n        0% { -webkit-transform: rotate(0deg); }\r\n        100% { -webkit-transform: rotate(360deg); }\r\n    }\r\n    .spin {\r\n        -webkit-animation: infiniteRotate 2s linear infinite; /* Safari */\r\n        animation: infiniteRotate 2s linear infinite;\r\n    }\r\n\r\n</style>";

        private const string SpinnerMarkup = "<div class=\"loading-overlay\"><div class=\"loading-container\"><svg color=\"white\" width=\"100\" height=\"100\" aria-hidden=\"true\" focusable=\"false\" data-prefix=\"fas\" data-icon=\"circle-notch\" class=\"spin loading-icon\" role=\"img\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 512 512\"><path fill=\"currentColor\" d=\"M288 39.056v16.659c0 10.804 7.281 20.159 17.686 23.066C383.204 100.434 440 171.518 440 256c0 101.689-82.295 184-184 184-101.689 0-184-82.295-184-184 0-84.47 56.786-155.564 134.312-177.219C216.719 75.874 224 66.517 224 55.712V39.064c0-15.709-14.834-27.153-30.046-23.234C86.603 43.482 7.394 141.206 8.003 257.332c.72 137.052 111.477 246.956 248.531 246.667C393.255 503.711 504 392.788 504 256c0-115.633-79.14-212.779-186.211-240.236C302.678 11.889 288 23.456 288 39.056z\"></path></svg></div></div>";

        /// <summary>
        /// The flag rendering reads; it trails the parameter by the hide delay.
        /// </summary>
        private bool isVisible = false;
        /// <summary>
        /// Latest value given to the setter, checked after the delay to drop hides that are out of
        /// date.
        /// </summary>
        private bool requestedVisible;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, SpinnerStyle);

            if (IsVisible)
            {
                builder.AddMarkupContent(1, SpinnerMarkup);
            }
        }

        [Parameter]
        public bool IsVisible
        {
            get => isVisible;
            // The returned task is not awaited, so the setter returns at once and an exception
            // inside SetVisibilityAsync does not reach the caller.
            set => SetVisibilityAsync(value).ConfigureAwait(false);
        }

        private async Task SetVisibilityAsync(bool value)
        {
            // Hiding is delayed but showing is immediate. A delayed false is dropped when true has
            // arrived since, so it cannot hide the spinner while work is still running.
            requestedVisible = value;
            if (value == false)
            {
                await Task.Delay(500); // Delay the spinner removal
                // E.g. false at 0 ms and true at 200 ms: when the wait ends at 500 ms this flag is
                // true, so the hide is dropped and the spinner stays.
                if (requestedVisible)
                    return;
            }

            isVisible = value;
            // Needed because the change can land after the delay, outside the render that set the
            // parameter.
            StateHasChanged();
        }
    }
}
