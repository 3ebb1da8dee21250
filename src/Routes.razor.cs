/*
 * Builds an authorized routing tree like App's, but scans the assembly containing Program and
 * supplies no NotFound template. Matched pages render in MainLayout through AuthorizeRouteView.
 * Unauthorized users get RedirectToLogin, and FocusOnNavigate then targets the first h1.
 */
using CyraLia.Web.Layout;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace CyraLia.Web
{
    [Authorize]
    public class Routes : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Router>(0);
            // Only routable components compiled into Program's assembly are matched here.
            builder.AddComponentParameter(1, "AppAssembly", typeof(Program).Assembly);
            builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)(routeData => found =>
            {
                found.OpenComponent<AuthorizeRouteView>(3);
                found.AddComponentParameter(4, "RouteData", routeData);
                found.AddComponentParameter(5, "DefaultLayout", typeof(MainLayout));
                // The context parameter goes unused, so a signed-out user and a signed-in user
                // lacking rights get the same redirect.
                found.AddAttribute(6, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
                {
                    notAuthorized.OpenComponent<RedirectToLogin>(7);
                    notAuthorized.CloseComponent();
                }));
                found.CloseComponent();
                // This is whitespace markup only; it keeps the sequence numbering consistent
                // between the two sibling components.
                found.AddMarkupContent(8, "\r\n        ");
                found.OpenComponent<FocusOnNavigate>(9);
                found.AddComponentParameter(10, "RouteData", routeData);
                found.AddComponentParameter(11, "Selector", "h1");
                found.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
