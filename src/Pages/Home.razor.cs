/*
 * Renders the signed-in dashboard at the site root: a page title, a Toasts area bound to the
 * messages list, and a static HTML block of action cards. The cards link to document-generation
 * pages or show buttons grouped by topic. ShowMessage and CreateToastMessage add entries to
 * messages, and the Toasts component displays whatever that list holds. Most of the page comes
 * from a single markup string, so changing the layout means editing that string rather than
 * builder calls.
 */
using BlazorBootstrap;
using CyraLia.Shared.DTOs;
using CyraLia.Web.Model;
using CyraLia.Web.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace CyraLia.Web.Pages;

/// <summary>
/// Authorize requires an authenticated user for the root route. Unlike ForgotPassword, this page
/// has no AllowAnonymous to override it.
/// </summary>
[Authorize]
[Route("/")]
public class Home : ComponentBase
{
    [Inject] private IJuridicoApiService JuridicoApiService { get; set; }

    private string message { get; set; }

    private ChatResultResponse chatResult { get; set; }

    private TextSubmissionModel TextSubmissionModel = new TextSubmissionModel();

    /// <summary>
    /// The same list instance is handed to Toasts, so entries added through ShowMessage appear the
    /// next time the component renders.
    /// </summary>
    List<ToastMessage> messages = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Home")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");

        // Toasts stack in the top-right corner, and the p-3 class adds padding around the stack.
        builder.OpenComponent<Toasts>(4);
        builder.AddComponentParameter(5, "class", "p-3");
        builder.AddComponentParameter(6, "Messages", messages);
        builder.AddComponentParameter(7, "Placement", ToastsPlacement.TopRight);
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\r\n");

        // The breadcrumb list holds two empty items, so the bar renders with no visible crumbs.
        builder.AddMarkupContent(9, "<div class=\"pagetitle\"><h1>Dashboard</h1>\r\n    <nav><ol class=\"breadcrumb\"><li></li>\r\n            <li></li></ol></nav></div>\r\n\r\n");
        // AddMarkupContent inserts this string as raw HTML that Blazor does not diff element by
        // element. Its anchors navigate by plain href through the router, and its buttons use type
        // button, so they submit no form.
        builder.AddMarkupContent(10, "<section class=\"section dashboard\"><div class=\"row\"><div class=\"col-lg-12\"><div class=\"card\"><div class=\"card-body text-center dashboard-content\"><h3 class=\"mt-3 mb-3\">Ações disponíveis para você</h3>\r\n                    <a href=\"/peticao-inicial\" class=\"btn custom-button-items custom-block\"><h5 class=\"card-title\">Gerar uma petição inicial</h5>\r\n                        <p class=\"text-center small\">A IA irá gerar uma petição inicial baseada nos dados que você fornecer.</p></a>\r\n                    \r\n                    <a href=\"/peticao-inicial\" class=\"btn custom-button-items custom-block\"><h5 class=\"card-title\">Gerar uma apelação cível</h5>\r\n                        <p class=\"text-center small\">A IA irá gerar uma apelação cível baseada nos dados que você fornecer.</p></a>\r\n                    <a href=\"/peticao-inicial\" class=\"btn custom-button-items custom-block\"><h5 class=\"card-title\">Gerar um parecer jurídico</h5>\r\n                        <p class=\"text-center small\">A IA irá gerar um parecer jurídico baseada nos dados que você fornecer.</p></a>\r\n                    <a href=\"/contestacao\" class=\"btn custom-button-items custom-block\"><h5 class=\"card-title\">Gerar uma contestação</h5>\r\n                        <p class=\"text-center small\">A IA irá gerar uma contestação baseada nos dados que você fornecer.</p></a></div></div></div>\r\n        <div class=\"col-lg-12\"><div class=\"card\"><div class=\"card-body row\"><h3 class=\"mt-3 mb-3\">Gerar documentos</h3>\r\n                    <div class=\"col-lg-6\"><button Type=\"button\" class=\"custom-button-items custom-button-items-small\"><p>Gerar uma impugnação à contestação</p></button></div>\r\n\r\n                    <div class=\"col-lg-6\"><button Type=\"button\" class=\"custom-button-items custom-button-items-small\"><p>Gerar uma reclamação trabalhista</p></button></div>\r\n\r\n                    <div class=\"col-lg-6\"><button Type=\"button\" class=\"custom-button-items custom-button-items-small\"><p>Gerar um agravo de instrumento</p></button></div>\r\n\r\n                    <div class=\"col-lg-6\"><button Type=\"button\" class=\"custom-button-items custom-button-items-small\"><p>Gerar um relatório processual para enviar ao cliente</p></button></div>\r\n\r\n                    <div class=\"col-lg-6\"><button Type=\"button\" class=\"custom-button-items custom-button-items-small\"><p>Gerar um roteiro para audiência</p></button></div>\r\n\r\n                    <div class=\"col-lg-6\"><button Type=\"button\" class=\"custom-button-items custom-button-items-small\"><p>Gerar um roteiro para uma sustentação oral</p></button></div>\r\n\r\n                    <div class=\"col-lg-6\"><button Type=\"button\" class=\"custom-button-items custom-button-items-small\"><p>Gerar um notificação extrajudicial</p></button></div>\r\n\r\n                    <div class=\"col-lg-6\"><button Type=\"button\" class=\"custom-button-items custom-button-items-small\"><p>Gerar um roteiro para a primeira consulta com o cliente</p></button></div>\r\n\r\n                    <div class=\"col-lg-6\"><button Type=\"button\" class=\"custom-button-items custom-button-items-small\"><p>Gerar um legenda para um post profissional nas redes sociais</p></button></div></div></div></div>\r\n\r\n        <div class=\"col-lg-12\"><div class=\"card\"><div class=\"card-body row\"><h3 class=\"mt-3 mb-3\">Análisar um documento</h3>\r\n                    <div class=\"col-lg-6\"><button Type=\"button\" class=\"custom-button-items custom-button-items-small\"><p>Resumir Petição Inicial</p></button></div></div></div></div>\r\n\r\n        <div class=\"col-lg-12\"><div class=\"card\"><div class=\"card-body row\"><h3 class=\"mt-3 mb-3\">Assuntos diversos</h3>\r\n                    <div class=\"col-lg-6\"><button Type=\"button\" class=\"custom-button-items custom-button-items-small\"><p>Responda uma pergunta jurídica</p></button></div>\r\n                    <div class=\"col-lg-6\"><button Type=\"button\" class=\"custom-button-items custom-button-items-small\"><p>Chat</p></button></div></div></div></div></div></section>");
    }

    /// <summary>
    /// The title defaults to empty and autoHide defaults to false, so a toast added without
    /// arguments stays on screen until it is dismissed.
    /// </summary>
    private void ShowMessage(ToastType toastType, string content, string title = "", bool autoHide = false)
    {
        messages.Add(CreateToastMessage(toastType, content, title, autoHide));
    }

    /// <summary>
    /// A new ToastMessage is built on each call, so no two entries in messages share an instance.
    /// </summary>
    private ToastMessage CreateToastMessage(ToastType toastType, string content, string title, bool autoHide)
    {
        return new ToastMessage
        {
            Title = title,
            Type = toastType,
            Message = content,
            AutoHide = autoHide,
        };
    }
}
