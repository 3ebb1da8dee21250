/*
 * Builds the main page layout by hand: a fixed header with logo and sidebar toggle, a profile
 * dropdown that appears only for authorized users, a sidebar holding NavMenu, and a main element
 * holding the page body. Elements carry a scope attribute so that scoped CSS selectors match them.
 * The layout subscribes to navigation changes when initialized, re-renders on each one, and
 * unsubscribes in Dispose. The logout button goes through the custom authentication state
 * provider, which the handler expects the injected provider to be.
 */
using CyraLia.Web.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace CyraLia.Web.Layout
{
    [Authorize]
    public class MainLayout : LayoutComponentBase, IDisposable
    {
        /// <summary>
        /// Added to each element so scoped stylesheet rules apply; it must match the attribute
        /// written inside the markup strings below, or elements built with the constant and
        /// elements built from markup would style differently.
        /// </summary>
        private const string Scope = "b-6vtd30y0qy";

        [Inject] private NavigationManager NavManager { get; set; }
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; }

        /// <summary>
        /// Base-relative path of the current page, kept current by OnLocationChanged.
        /// </summary>
        private string currentUrl;
        private string CurrentRoute => new Uri(NavManager.Uri).LocalPath;

        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer can match frames between
        /// renders; 17 to 40 are taken inside AuthorizedContent and 41 follows them, so any new
        /// frame needs a number not yet used.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "header");
            builder.AddAttribute(1, "id", "header");
            builder.AddAttribute(2, "class", "header fixed-top d-flex align-items-center");
            builder.AddAttribute(3, Scope);
            builder.AddMarkupContent(4, "<div class=\"d-flex align-items-center justify-content-between\" b-6vtd30y0qy><a href=\"/\" class=\"logo d-flex align-items-center\" b-6vtd30y0qy><img src=\"assets/img/logo.png\" alt b-6vtd30y0qy>\r\n            <span class=\"d-none d-lg-block\" b-6vtd30y0qy>Juris Pronto</span></a>\r\n        <i class=\"bi bi-list toggle-sidebar-btn\" onclick=\"toggleSidebar()\" b-6vtd30y0qy></i></div>\r\n\r\n    ");

            builder.OpenElement(5, "nav");
            builder.AddAttribute(6, "class", "header-nav ms-auto");
            builder.AddAttribute(7, Scope);

            builder.OpenElement(8, "ul");
            builder.AddAttribute(9, "class", "d-flex align-items-center");
            builder.AddAttribute(10, Scope);
            builder.AddMarkupContent(11, "<li class=\"nav-item d-block d-lg-none\" b-6vtd30y0qy><a class=\"nav-link nav-icon search-bar-toggle \" href=\"#\" b-6vtd30y0qy><i class=\"bi bi-search\" b-6vtd30y0qy></i></a></li>\r\n\r\n            ");

            builder.OpenElement(12, "li");
            builder.AddAttribute(13, "class", "nav-item dropdown pe-3");
            builder.AddAttribute(14, Scope);

            // AuthorizeView chooses between Authorized and NotAuthorized from the current
            // authentication state; the NotAuthorized fragment renders nothing, so signed-out
            // users see an empty list item instead of the profile dropdown.
            builder.OpenComponent<AuthorizeView>(15);
            builder.AddAttribute(16, "Authorized", (RenderFragment<AuthenticationState>)AuthorizedContent);
            builder.AddAttribute(41, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content => { }));
            builder.CloseComponent();

            // Closes li, ul, nav and header in reverse of their opening order; every open must be
            // paired or the render tree is malformed.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(42, "\r\n\r\n\r\n\r\n");

            builder.OpenElement(43, "aside");
            builder.AddAttribute(44, "id", "sidebar");
            builder.AddAttribute(45, "class", "sidebar");
            builder.AddAttribute(46, Scope);
            // NavMenu renders its own links and subscribes to navigation itself.
            builder.OpenComponent<NavMenu>(47);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(48, "\r\n\r\n");

            builder.OpenElement(49, "main");
            builder.AddAttribute(50, "id", "main");
            builder.AddAttribute(51, "class", "main");
            builder.AddAttribute(52, Scope);
            // Body is the routed page content supplied to the layout.
            builder.AddContent(53, Body);
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the dropdown for a signed-in user: the identity name as toggle text, a profile
        /// link and a logout button; a null identity leaves the name empty.
        /// </summary>
        private RenderFragment AuthorizedContent(AuthenticationState context) => content =>
        {
            content.OpenElement(17, "a");
            content.AddAttribute(18, "class", "nav-link nav-profile d-flex align-items-center pe-0");
            content.AddAttribute(19, "href", "#");
            content.AddAttribute(20, "data-bs-toggle", "dropdown");
            content.AddAttribute(21, Scope);
            content.OpenElement(22, "span");
            content.AddAttribute(23, "class", "d-none d-md-block dropdown-toggle ps-2");
            content.AddAttribute(24, Scope);
            content.AddContent(25, context.User.Identity?.Name);
            content.CloseElement();
            content.CloseElement();

            content.AddMarkupContent(26, "\r\n\r\n                        ");

            content.OpenElement(27, "ul");
            content.AddAttribute(28, "class", "dropdown-menu dropdown-menu-end dropdown-menu-arrow profile");
            content.AddAttribute(29, Scope);
            content.AddMarkupContent(30, "<li b-6vtd30y0qy><a class=\"dropdown-item d-flex align-items-center\" href=\"account/manage\" b-6vtd30y0qy><i class=\"bi bi-person\" b-6vtd30y0qy></i>\r\n                                    <span b-6vtd30y0qy>Perfil</span></a></li>\r\n\r\n                            ");
            content.AddMarkupContent(31, "<li b-6vtd30y0qy><hr class=\"dropdown-divider\" b-6vtd30y0qy></li>\r\n\r\n                            ");

            content.OpenElement(32, "li");
            content.AddAttribute(33, Scope);
            content.OpenElement(34, "button");
            content.AddAttribute(35, "type", "button");
            // The callback is bound to this component, so the layout re-renders once LogoutHandler
            // finishes.
            content.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LogoutHandler));
            content.AddAttribute(37, "class", "dropdown-item d-flex align-items-center");
            content.AddAttribute(38, Scope);
            content.AddMarkupContent(39, "<i class=\"bi bi-box-arrow-right\" b-6vtd30y0qy></i>\r\n                                    ");
            content.AddMarkupContent(40, "<span b-6vtd30y0qy>Sair</span>");
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        };

        protected override void OnInitialized()
        {
            currentUrl = NavManager.ToBaseRelativePath(NavManager.Uri);
            // The handler stays attached until Dispose removes it; without that removal the
            // navigation manager keeps calling a layout that is gone.
            NavManager.LocationChanged += OnLocationChanged;
        }
        private void OnLocationChanged(object sender, LocationChangedEventArgs e)
        {
            currentUrl = NavManager.ToBaseRelativePath(e.Location);
            // The event arrives outside the normal render cycle, so a re-render must be requested.
            this.StateHasChanged();
        }

        private async Task LogoutHandler()
        {
            // Passes null to the provider's UpdateAuthenticationState; the cast throws
            // InvalidCastException if the registered provider is of another type.
            await ((CustomAuthenticationStateProvider)AuthStateProvider).UpdateAuthenticationState(null);
        }

        private void Signup()
        {
        }

        private void Login()
        {
            // Navigates without forcing a full page reload and without replacing the current
            // history entry.
            NavManager.NavigateTo("/login", false, false);
        }

        /// <summary>
        /// Called by the renderer when the layout is removed, through IDisposable.
        /// </summary>
        public void Dispose()
        {
            NavManager.LocationChanged -= OnLocationChanged;
        }
    }
}
