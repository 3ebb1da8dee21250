/*
 * Sends the browser to login, passing the current address as an escaped returnUrl.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace CyraLia.Web
{
    [Authorize]
    public class RedirectToLogin : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        protected override void OnInitialized()
        {
            // forceLoad makes this a full page request rather than client-side routing.
            NavigationManager.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(NavigationManager.Uri), forceLoad: true);
        }
    }
}
