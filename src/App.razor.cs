/*
 * Builds the root routing tree in code. A Router scans App's assembly for routable components. On
 * a match, AuthorizeRouteView renders the page inside MainLayout, and renders RedirectToLogin
 * instead when authorization fails. FocusOnNavigate then moves focus to the first h1. When no
 * route matches, the page title is set and a fixed 404 block is rendered inside a LayoutView.
 */
using CyraLia.Web.Layout;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace CyraLia.Web
{
    [Authorize]
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literal constants tied to each call site, so the renderer's
            // diff can match frames between renders; computing them at runtime would break that
            // matching.
            builder.OpenComponent<Router>(0);
            builder.AddComponentParameter(1, "AppAssembly", typeof(App).Assembly);
            // Found is a template that Router calls with the matched RouteData, and its frames go
            // to the inner builder, not the outer one.
            builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)(routeData => found =>
            {
                found.OpenComponent<AuthorizeRouteView>(3);
                found.AddComponentParameter(4, "RouteData", routeData);
                found.AddComponentParameter(5, "DefaultLayout", typeof(MainLayout));
                // The AuthenticationState context is ignored, so every authorization failure leads
                // to the same redirect.
                found.AddAttribute(6, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
                {
                    notAuthorized.OpenComponent<RedirectToLogin>(7);
                    notAuthorized.CloseComponent();
                }));
                found.CloseComponent();
                found.AddMarkupContent(8, "\r\n        ");
                found.OpenComponent<FocusOnNavigate>(9);
                found.AddComponentParameter(10, "RouteData", routeData);
                found.AddComponentParameter(11, "Selector", "h1");
                found.CloseComponent();
            }));
            builder.AddAttribute(12, "NotFound", (RenderFragment)(notFound =>
            {
                notFound.OpenComponent<PageTitle>(13);
                notFound.AddAttribute(14, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(15, "Não encontrada")));
                notFound.CloseComponent();
                notFound.AddMarkupContent(16, "\r\n        ");
                notFound.OpenComponent<LayoutView>(17);
                // The whole 404 page is one static markup frame, emitted as raw HTML with no
                // per-element diffing.
                notFound.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(19,
                    "<main><div class=\"container\"><section class=\"section error-404 min-vh-100 d-flex flex-column align-items-center justify-content-center\"><h1>404</h1>\r\n                        <h2>The page you are looking for doesn't exist.</h2>\r\n                        <a class=\"btn\" href=\"/\">Voltar</a>\r\n                        <img src=\"assets/img/not-found.svg\" class=\"img-fluid py-5\" alt=\"Pagina não encontrada\"></section></div></main>")));
                notFound.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
