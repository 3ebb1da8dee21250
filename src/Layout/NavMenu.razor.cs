/*
 * Renders the sidebar navigation list: Dashboard, Histórico and Planos links for every user, plus
 * an Add User link when the principal carries an Admin claim. Each link gets the "collapsed" class
 * unless the browser URI ends with its path, which marks it as the current page. The principal is
 * read from the authentication state during async initialization, and navigation events trigger a
 * re-render so the highlighted link follows the URL. The navigation handler added at
 * initialization is removed in Dispose.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using System.Security.Claims;
using System.Threading.Tasks;
using System;
using CyraLia.Web.Helpers;

namespace CyraLia.Web.Layout
{
    [Authorize]
    public class NavMenu : ComponentBase, IDisposable
    {
        /// <summary>
        /// Must match the attribute written inside the markup strings below so scoped styles reach
        /// every element.
        /// </summary>
        private const string Scope = "b-gp1zp6a4ju";

        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        /// <summary>
        /// Null until OnInitializedAsync has read the authentication state; IsAdmin gives false for
        /// null, so a render before then shows no admin link.
        /// </summary>
        public ClaimsPrincipal User { get; private set; }

        /// <summary>
        /// Base-relative path of the current page, kept current by OnLocationChanged.
        /// </summary>
        private string currentUrl;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "sidebar-nav");
            builder.AddAttribute(2, "id", "sidebar-nav");
            builder.AddAttribute(3, Scope);

            builder.OpenElement(4, "li");
            builder.AddAttribute(5, "class", "nav-item");
            builder.AddAttribute(6, Scope);
            builder.OpenElement(7, "a");
            builder.AddAttribute(8, "class", "nav-link " + GetMenuClass("/"));
            builder.AddAttribute(9, "href", "/");
            builder.AddAttribute(10, Scope);
            builder.AddMarkupContent(11, "<i class=\"bi bi-grid\" b-gp1zp6a4ju></i>\r\n            ");
            builder.AddMarkupContent(12, "<span b-gp1zp6a4ju>Dashboard</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(13, "\r\n\r\n    ");

            builder.OpenElement(14, "li");
            builder.AddAttribute(15, "class", "nav-item");
            builder.AddAttribute(16, Scope);
            builder.OpenElement(17, "a");
            builder.AddAttribute(18, "class", "nav-link " + GetMenuClass("Historico"));
            builder.AddAttribute(19, "href", "Historico");
            builder.AddAttribute(20, Scope);
            builder.AddMarkupContent(21, "<i class=\"bi bi-card-list\" b-gp1zp6a4ju></i>\r\n            ");
            builder.AddMarkupContent(22, "<span b-gp1zp6a4ju>Histórico</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(23, "\r\n\r\n    ");

            builder.OpenElement(24, "li");
            builder.AddAttribute(25, "class", "nav-item");
            builder.AddAttribute(26, Scope);
            builder.OpenElement(27, "a");
            builder.AddAttribute(28, "class", "nav-link " + GetMenuClass("Planos"));
            builder.AddAttribute(29, "href", "Planos");
            builder.AddAttribute(30, Scope);
            builder.AddMarkupContent(31, "<i class=\"ri-contacts-line\" b-gp1zp6a4ju></i>\r\n            ");
            builder.AddMarkupContent(32, "<span b-gp1zp6a4ju>Planos</span>");
            builder.CloseElement();
            builder.CloseElement();

            // Sequence numbers 33 to 41 live only in this block, so the renderer can add or remove
            // the whole item when the admin check changes.
            if (User.IsAdmin())
            {
                builder.OpenElement(33, "li");
                builder.AddAttribute(34, "class", "nav-item");
                builder.AddAttribute(35, Scope);
                builder.OpenElement(36, "a");
                builder.AddAttribute(37, "class", "nav-link " + GetMenuClass("Account/AddUser"));
                builder.AddAttribute(38, "href", "Account/AddUser");
                builder.AddAttribute(39, Scope);
                builder.AddMarkupContent(40, "<i class=\"bi bi-person\" b-gp1zp6a4ju></i>\r\n                ");
                builder.AddMarkupContent(41, "<span b-gp1zp6a4ju>Add User</span>");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Runs before OnInitializedAsync; subscribing here means navigation during the auth
            // lookup is still seen.
            currentUrl = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
            NavigationManager.LocationChanged += OnLocationChanged;
        }

        protected override async Task OnInitializedAsync()
        {
            // If this lookup completes asynchronously, the component renders once with User null
            // and again when it finishes.
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            User = authState.User;
        }

        private bool IsCurrentPage(string url)
        {
            // Plain suffix test on the whole absolute URI: "/" matches only a URI ending in a
            // slash, such as the root, and a query string or fragment after the path stops any
            // match.
            return NavigationManager.Uri.EndsWith(url);
        }

        private string GetMenuClass(string url)
        {
            if (!IsCurrentPage(url))
            {
                return " collapsed ";
            }
            return string.Empty;
        }

        private void OnLocationChanged(object sender, LocationChangedEventArgs e)
        {
            currentUrl = NavigationManager.ToBaseRelativePath(e.Location);
            // The re-render runs GetMenuClass again against the new URI, moving the highlight to
            // the matching link.
            StateHasChanged();
        }

        public void Dispose()
        {
            // Detaches the handler added in OnInitialized so the navigation manager stops calling
            // this component.
            NavigationManager.LocationChanged -= OnLocationChanged;
        }
    }
}
