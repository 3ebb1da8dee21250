/*
 * Authenticated page that walks a user through three steps of drafting a contestação with the
 * juridical API. Step one collects author, defendant and a facts summary in `model` and sends them
 * to `CreateInitialPetition`, which returns a structured draft. Step two lets the user edit that
 * draft, held in `initialPetitionResponse`, and sends it to `CreateInitialPetitionFinal`. Step
 * three shows the resulting petition text in an editable text area, with token counts. The render
 * tree is built by hand: three flags pick the card, and each submit handler moves the flags
 * forward only when its API call succeeds.
 */
using System.Linq.Expressions;
using BlazorBootstrap;
using CyraLia.Shared.DTOs;
using CyraLia.Shared.Resources;
using CyraLia.Web.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace CyraLia.Web.Pages;

[Authorize]
[Route("/contestacao")]
public class Contestacao : ComponentBase
{
    /// <summary>
    /// Step flags. `BuildRenderTree` tests them in the order part 1, 2, 3, so an earlier true flag
    /// wins. Each handler clears the current flag and sets the next one.
    /// </summary>
    private bool showPart1 = true;
    private bool showPart2;
    private bool showPart3;
    /// <summary>
    /// Passed to `SpinnerJu` as `IsVisible`. It is true only while a handler awaits the API.
    /// </summary>
    private bool showSpinner { get; set; }

    /// <summary>
    /// The same list instance goes to `Toasts` on every render. `ShowMessage` only appends to it.
    /// </summary>
    List<ToastMessage> messages = [];

    void ShowMessage(ToastType toastType, string content, string title = "", bool autoHide = false) => 
        messages.Add(CreateToastMessage(toastType, content, title, autoHide));

    ToastMessage CreateToastMessage(ToastType toastType, string content, string title, bool autoHide) => new()
    {
        Title = title,
        Type = toastType,
        Message = content,
        AutoHide = autoHide
    };

    /// <summary>
    /// Bound to the step one form. Its data annotations decide when `HandleValidSubmit` fires.
    /// </summary>
    InitialPetitionPart1DTO model = new();
    string message { get; set; }
    /// <summary>
    /// Null until step one succeeds. Step two binds its fields straight to this object, and
    /// `showPart2` is set only after it has been assigned.
    /// </summary>
    InitialPetitionResponseDTO initialPetitionResponse { get; set; }
    /// <summary>
    /// Produced by step two and read by step three and by `AddTokenUsage`.
    /// </summary>
    InitialPetitionPart2ResponseDTO initialPetitionPart2Response { get; set; }
    [Inject]
    IJuridicoApiService JuridicoApiService { get; set; }
    /// <summary>
    /// Set while a request is in flight and cleared in each handler's finally. This disables the
    /// submit button against a second submission.
    /// </summary>
    bool isButtonDisable { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals per call site: roughly 0–12 for the shared header, 17–81
    /// for step one, 82–177 for step two and 190–211 for step three. They must stay unique and
    /// constant at each position so that render-tree diffing matches frames across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "Contestação")));
        builder.CloseComponent();

        builder.OpenComponent<SpinnerJu>(4);
        builder.AddComponentParameter(5, "IsVisible", showSpinner);
        builder.CloseComponent();

        builder.OpenComponent<Toasts>(7);
        builder.AddComponentParameter(8, "class", "p-3");
        builder.AddComponentParameter(9, "Messages", messages);
        builder.AddComponentParameter(10, "Placement", ToastsPlacement.TopRight);
        builder.CloseComponent();

        builder.AddMarkupContent(12, "<div class=\"pagetitle\"><h1>Contestação</h1>\r\n    <nav><ol class=\"breadcrumb\"><li class=\"breadcrumb-item\"><a href=\"/\">Dashboard</a></li>\r\n            <li class=\"breadcrumb-item active\">Contestação</li></ol></nav></div>\r\n\r\n");

        builder.OpenElement(13, "section");
        builder.AddAttribute(14, "class", "section dashboard");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "row");

        // Only one card is rendered per pass. Switching flags swaps the whole card rather than
        // hiding it.
        if (showPart1)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col-lg-12");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "card");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "card-body row");
            builder.AddMarkupContent(23, "<h3 class=\"mt-3 mb-3\">Contestação</h3>");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "col-lg-6");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "col-lg-12");

            builder.OpenComponent<EditForm>(28);
            builder.AddComponentParameter(29, "Model", model);
            builder.AddComponentParameter(30, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext argument is ignored. The child content only emits the validator, the
            // fields and the button.
            builder.AddAttribute(31, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(32);
                form.CloseComponent();

                // Each `AddField` call opens its own region, so the inner numbers 0–12 restart
                // there. The outer sequence (34, 48, 62) only needs to be distinct from its
                // siblings.
                AddField<InputText>(form, 34, "Author", "Autor", "Author", "150", null,
                    model.Author, value => model.Author = value, () => model.Author);
                AddField<InputText>(form, 48, "Defendant", "Réu", "Defendant", "150", null,
                    model.Defendant, value => model.Defendant = value, () => model.Defendant);
                AddField<InputTextArea>(form, 62, "textAreaInput", "Resumo dos fatos", "textAreaInput", "5000", "height: 200px;",
                    model.FactsSummary, value => model.FactsSummary = value, () => model.FactsSummary);

                // Disabled while `isButtonDisable` is true, so the form cannot resubmit during the
                // await.
                form.OpenElement(77, "button");
                form.AddAttribute(78, "disabled", isButtonDisable);
                form.AddAttribute(79, "type", "submit");
                form.AddAttribute(80, "class", "btn btn-primary mt-2");
                form.AddMarkupContent(81, "Gerar");
                form.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (showPart2)
        {
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "col-lg-12");
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "card");
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "card-body row");
            builder.AddMarkupContent(88, "<h3 class=\"mt-3 mb-3\">Revise os dados antes</h3>");
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "col-lg-6");
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "col-lg-12");

            // `OnValidSubmit` here depends on validation of `model`. The fields below write to
            // `initialPetitionResponse`, and their `ValidationMessage` components point at those
            // properties through the value expressions.
            builder.OpenComponent<EditForm>(93);
            builder.AddComponentParameter(94, "Model", model);
            builder.AddComponentParameter(95, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidFinalSubmit));
            builder.AddAttribute(96, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(97);
                form.CloseComponent();

                AddField<InputText>(form, 99, "Author", "Tipo da ação", "Author", "150", null,
                    initialPetitionResponse.TipoAcao, value => initialPetitionResponse.TipoAcao = value, () => initialPetitionResponse.TipoAcao);
                AddField<InputTextArea>(form, 113, "textAreaInput", "Teses jurídicas", "textAreaInput", "5000", "height: 200px;",
                    initialPetitionResponse.FundamentosJuridicos, value => initialPetitionResponse.FundamentosJuridicos = value, () => initialPetitionResponse.FundamentosJuridicos);
                AddField<InputText>(form, 128, "Author", "Juizo", "Author", "150", null,
                    initialPetitionResponse.ForoCompetente, value => initialPetitionResponse.ForoCompetente = value, () => initialPetitionResponse.ForoCompetente);
                AddField<InputText>(form, 142, "Author", "Valor", "Author", "150", null,
                    initialPetitionResponse.Valor, value => initialPetitionResponse.Valor = value, () => initialPetitionResponse.Valor);
                AddField<InputTextArea>(form, 156, "textAreaInput", "Provas", "textAreaInput", "5000", "height: 200px;",
                    initialPetitionResponse.Provas, value => initialPetitionResponse.Provas = value, () => initialPetitionResponse.Provas);

                form.OpenElement(171, "button");
                form.AddAttribute(172, "disabled", isButtonDisable);
                form.AddAttribute(173, "type", "submit");
                form.AddAttribute(174, "class", "btn btn-primary mt-2");
                form.AddMarkupContent(175, "Gerar");
                form.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Renders the petition text and token usage only when a step two response object
            // exists.
            if (initialPetitionPart2Response != null)
            {
                builder.AddContent(176, initialPetitionPart2Response.Petition);
                AddTokenUsage(builder, 177);
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (showPart3)
        {
            builder.OpenElement(190, "div");
            builder.AddAttribute(191, "class", "col-lg-12");
            builder.OpenElement(192, "div");
            builder.AddAttribute(193, "class", "card");
            builder.OpenElement(194, "div");
            builder.AddAttribute(195, "class", "card-body row");
            builder.AddMarkupContent(196, "<h3 class=\"mt-3 mb-3\">Revise os dados antes</h3>");
            builder.OpenElement(197, "div");
            builder.AddAttribute(198, "class", "col-lg-6");
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "col-lg-12");
            builder.OpenElement(201, "div");
            builder.AddAttribute(202, "class", "form-group mb-3");
            builder.AddMarkupContent(203, "<label for=\"textAreaInput\">Petição</label>");

            // Two-way binding without a submit: `ValueChanged` writes each edit back into
            // `initialPetitionPart2Response.Petition`.
            builder.OpenComponent<InputTextArea>(204);
            builder.AddComponentParameter(205, "id", "textAreaInput");
            builder.AddComponentParameter(206, "class", "form-control");
            builder.AddComponentParameter(207, "style", "min-height: 500px;");
            builder.AddComponentParameter(208, "Value", initialPetitionPart2Response.Petition);
            builder.AddComponentParameter(209, "ValueChanged", EventCallback.Factory.Create<string>(this, value => initialPetitionPart2Response.Petition = value));
            builder.AddComponentParameter(210, "ValueExpression", (Expression<Func<string>>)(() => initialPetitionPart2Response.Petition));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            // `AddTokenUsage` dereferences `initialPetitionPart2Response`, so it is only called
            // behind this null check.
            if (initialPetitionPart2Response != null)
            {
                AddTokenUsage(builder, 211);
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the `row` div and the `section` opened before the step branches.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one form group: a label, an input of type `TInput` and its validation message. The
    /// same `valueExpression` feeds both `ValueExpression` and `For`, so messages attach to the
    /// field the input edits. The input's `Value`/`ValueChanged` pair is driven by the caller's
    /// getter value and setter.
    /// </summary>
    void AddField<TInput>(RenderTreeBuilder builder, int sequence, string labelFor, string label, string id, string maxLength, string style,
        string value, Action<string> setValue, Expression<Func<string>> valueExpression) where TInput : InputBase<string>
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group mb-3");
        // `label` and `labelFor` are interpolated into raw markup, so they render as HTML rather
        // than as text.
        builder.AddMarkupContent(2, $"<label for=\"{labelFor}\">{label}</label>");

        builder.OpenComponent<TInput>(3);
        builder.AddComponentParameter(4, "id", id);
        builder.AddComponentParameter(5, "maxlength", maxLength);
        builder.AddComponentParameter(6, "class", "form-control");
        // When `style` is null the attribute is left out entirely. Text areas pass a height, plain
        // inputs pass null.
        if (style != null)
        {
            builder.AddComponentParameter(7, "style", style);
        }
        builder.AddComponentParameter(8, "Value", value);
        // Passing `this` as receiver makes the component re-render after each value change.
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddComponentParameter(10, "ValueExpression", valueExpression);
        builder.CloseComponent();

        builder.OpenComponent<ValidationMessage<string>>(11);
        builder.AddComponentParameter(12, "For", valueExpression);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds three paragraphs in their own region: prompt tokens sent, completion tokens received,
    /// and total tokens. It reads `initialPetitionPart2Response` directly, so callers must ensure
    /// it is non-null.
    /// </summary>
    void AddTokenUsage(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-lg-12 mt-2");

        builder.OpenElement(2, "p");
        builder.AddContent(3, "Total de tokens enviado: ");
        builder.AddContent(4, initialPetitionPart2Response.PromptTokens);
        builder.CloseElement();

        builder.OpenElement(5, "p");
        builder.AddContent(6, "Total de tokens recebido: ");
        builder.AddContent(7, initialPetitionPart2Response.CompletionTokens);
        builder.CloseElement();

        builder.OpenElement(8, "p");
        builder.AddContent(9, "Total: ");
        builder.AddContent(10, initialPetitionPart2Response.TotalTokens);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Step one submit. A null API result is turned into an exception by `?? throw`, so null and
    /// failed calls share the catch path. The step flags change only on success. Because the
    /// callback targets this component, the spinner shows during the await and the page re-renders
    /// when the task completes.
    /// </summary>
    async Task HandleValidSubmit()
    {
        try
        {
            showSpinner = true;
            isButtonDisable = true;
            initialPetitionResponse = await JuridicoApiService.CreateInitialPetition(model) ?? throw new HttpRequestException();

            showPart1 = false;
            showPart2 = true;
            showSpinner = false;
        }
        catch (Exception)
        {
            showSpinner = false;
            isButtonDisable = false;
            // Shows the localized generic error as an auto-hiding danger toast. The user stays on
            // the current step with the data already entered.
            ShowMessage(ToastType.Danger, Resource.Error, autoHide: true);
        }
        finally
        {
            // Runs on both paths, so the button is always re-enabled after the call ends.
            isButtonDisable = false;
        }
    }

    /// <summary>
    /// Step two submit. It sends the user-edited `initialPetitionResponse`, and on success moves
    /// from step two to step three. Null results and errors are handled the same way as in
    /// `HandleValidSubmit`.
    /// </summary>
    async Task HandleValidFinalSubmit()
    {
        try
        {
            showSpinner = true;
            isButtonDisable = true;
            // The result replaces any earlier step two response. If the call fails, the previous
            // value is kept because the assignment never happens.
            initialPetitionPart2Response = await JuridicoApiService.CreateInitialPetitionFinal(initialPetitionResponse) ?? throw new HttpRequestException();

            showPart2 = false;
            showPart3 = true;
            showSpinner = false;
        }
        catch (Exception)
        {
            showSpinner = false;
            isButtonDisable = false;
            ShowMessage(ToastType.Danger, Resource.Error, autoHide: true);
        }
        finally
        {
            isButtonDisable = false;
        }
    }
}
