/*
 * Declares an empty component class that carries an Authorize attribute.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace CyraLia.Web
{
    [Authorize]
    public class _Imports : ComponentBase
    {
    }
}
