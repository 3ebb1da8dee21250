/*
 * Runs a three-step petition page. Step one collects author, defendant and a facts summary and
 * sends them to the injected API service. Step two lets the user edit the fields the service
 * returns (action type, legal theses, court, value, evidence), and those are sent back in the same
 * object. Step three shows the resulting petition text with its token counts. Three booleans pick
 * the step that BuildRenderTree draws. The two submit handlers are the only code that moves
 * between steps: each shows the spinner, disables the button and awaits the service, and on a null
 * or thrown result it stays on the current step and appends an error toast to the shared messages
 * list.
 */
using System.Linq.Expressions;
using CyraLia.Shared.DTOs;
using CyraLia.Shared.Resources;
using CyraLia.Web.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace CyraLia.Web.Pages;

/// <summary>
/// Initial Petition Page Logic
/// Handles initial petition generation in 2 parts
/// </summary>
[Authorize]
[Route("/peticao-inicial")]
public class InitialPetition : ComponentBase
{
    /// <summary>
    /// Form model for initial petition - Part 1
    /// </summary>
    private InitialPetitionPart1DTO petition = new();

    /// <summary>
    /// Initial petition response from Part 1 generation
    /// </summary>
    private InitialPetitionResponseDTO? initialPetitionResponse;

    /// <summary>
    /// Initial petition response from Part 2 generation
    /// </summary>
    private InitialPetitionPart2ResponseDTO? initialPetitionPart2Response;

    /// <summary>
    /// Indicates whether part 1 document is displayed
    /// </summary>
    private bool showPart1 = true;

    /// <summary>
    /// Indicates whether the review form of part 2 is displayed
    /// </summary>
    private bool showPart2;

    /// <summary>
    /// Indicates whether the generated petition is displayed
    /// </summary>
    private bool showPart3;

    /// <summary>
    /// Passed to SpinnerJu as IsVisible. It is set true before each service call and false once the
    /// call ends, whether it succeeded or failed.
    /// </summary>
    private bool showSpinner { get; set; }

    /// <summary>
    /// Bound to the submit button's disabled attribute. Each handler sets it while the call runs
    /// and its finally block clears it, so the button is enabled again on both success and failure.
    /// </summary>
    private Boolean isButtonDisable { get; set; }

    #region Rendering

    /// <summary>
    /// The markup is built by hand. Each call site uses a fixed sequence number, so the render diff
    /// can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Petição inicial")));
        builder.CloseComponent();

        builder.OpenComponent<SpinnerJu>(3);
        builder.AddComponentParameter(4, "IsVisible", showSpinner);
        builder.CloseComponent();

        // Receives the same list that ShowMessage appends to, so a new toast shows on the next
        // render.
        builder.OpenComponent<BlazorBootstrap.Toasts>(5);
        builder.AddComponentParameter(6, "class", "p-3");
        builder.AddComponentParameter(7, "Messages", messages);
        builder.AddComponentParameter(8, "Placement", BlazorBootstrap.ToastsPlacement.TopRight);
        builder.CloseComponent();

        builder.AddMarkupContent(9,
            "<div class=\"pagetitle\"><h1>Petição inicial</h1>" +
            "<nav><ol class=\"breadcrumb\"><li class=\"breadcrumb-item\"><a href=\"/\">Dashboard</a></li>" +
            "<li class=\"breadcrumb-item active\">Petição inicial</li></ol></nav></div>");

        builder.OpenElement(10, "section");
        builder.AddAttribute(11, "class", "section dashboard");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "row");

        // The flags are tested in order and the first true one wins. showPart1 starts true and the
        // first successful submit clears it. Each step has its own sequence number (14, 15, 16),
        // so switching steps replaces the card instead of patching it. If all three flags are
        // false, the row stays empty.
        if (showPart1)
        {
            RenderCard(builder, 14, "Petição Inicial", RenderPart1);
        }
        else if (showPart2)
        {
            RenderCard(builder, 15, "Revise os dados antes", RenderPart2);
        }
        else if (showPart3)
        {
            RenderCard(builder, 16, "Revise os dados antes", RenderPart3);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the card frame shared by every step, with its content in the left column
    /// </summary>
    private static void RenderCard(RenderTreeBuilder builder, int sequence, string heading, RenderFragment content)
    {
        // The region gives the card its own sequence space, so the inner numbers 0 to 9 cannot
        // clash with the caller's numbers 14 to 16.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-lg-12");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card-body row");
        builder.AddMarkupContent(6, $"<h3 class=\"mt-3 mb-3\">{heading}</h3>");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "col-lg-6");
        // Invokes the step's render method inside the left col-lg-6 column. The heading is
        // inserted above it as raw markup.
        builder.AddContent(9, content);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Step 1: author, defendant and facts summary
    /// </summary>
    private void RenderPart1(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-lg-12");
        builder.OpenComponent<EditForm>(2);
        // EditForm builds its EditContext from petition. The validator added below checks the
        // model's data annotations, and OnValidSubmit runs HandleValidSubmit only when that check
        // passes.
        builder.AddComponentParameter(3, "Model", petition);
        builder.AddComponentParameter(4, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        // The EditContext argument goes unused. Each field is wrapped in its own region numbered 1
        // to 4.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            form.OpenComponent<DataAnnotationsValidator>(0);
            form.CloseComponent();

            // The setter lambda writes typed text back into the DTO. The expression tells the
            // input and its validation message which property they belong to. The "150" is passed
            // through as the maxlength attribute.
            RenderTextField<InputText>(form, 1, "Author", "Autor", "Author", "150", null,
                petition.Author, value => petition.Author = value, () => petition.Author, true);

            RenderTextField<InputText>(form, 2, "Defendant", "Réu", "Defendant", "150", null,
                petition.Defendant, value => petition.Defendant = value, () => petition.Defendant, true);

            RenderTextField<InputTextArea>(form, 3, "textAreaInput", "Resumo dos fatos", "textAreaInput", "5000", "height: 200px;",
                petition.FactsSummary, value => petition.FactsSummary = value, () => petition.FactsSummary, true);

            RenderSubmitButton(form, 4);
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Step 2: review of the data generated from step 1
    /// </summary>
    private void RenderPart2(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-lg-12");
        builder.OpenComponent<EditForm>(2);
        // initialPetitionResponse is set before showPart2 becomes true, and the handler throws
        // rather than store null. So by the time this form renders it holds the response from step
        // one.
        builder.AddComponentParameter(3, "Model", initialPetitionResponse);
        // Submitting sends the edited object itself to the second service call.
        builder.AddComponentParameter(4, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidFinalSubmit));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            form.OpenComponent<DataAnnotationsValidator>(0);
            form.CloseComponent();

            // Each field reads and writes one property of the step-one response, so edits change
            // that object directly.
            RenderTextField<InputText>(form, 1, "Author", "Tipo da ação", "Author", "150", null,
                initialPetitionResponse.TipoAcao, value => initialPetitionResponse.TipoAcao = value,
                () => initialPetitionResponse.TipoAcao, true);

            RenderTextField<InputTextArea>(form, 2, "textAreaInput", "Teses jurídicas", "textAreaInput", "5000", "height: 200px;",
                initialPetitionResponse.FundamentosJuridicos, value => initialPetitionResponse.FundamentosJuridicos = value,
                () => initialPetitionResponse.FundamentosJuridicos, true);

            RenderTextField<InputText>(form, 3, "Author", "Juizo", "Author", "150", null,
                initialPetitionResponse.ForoCompetente, value => initialPetitionResponse.ForoCompetente = value,
                () => initialPetitionResponse.ForoCompetente, true);

            RenderTextField<InputText>(form, 4, "Author", "Valor", "Author", "150", null,
                initialPetitionResponse.Valor, value => initialPetitionResponse.Valor = value,
                () => initialPetitionResponse.Valor, true);

            RenderTextField<InputTextArea>(form, 5, "textAreaInput", "Provas", "textAreaInput", "5000", "height: 200px;",
                initialPetitionResponse.Provas, value => initialPetitionResponse.Provas = value,
                () => initialPetitionResponse.Provas, true);

            RenderSubmitButton(form, 6);
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Added after the form closes. The petition text is emitted as plain text content,
        // followed by the token counts in a region numbered 7.
        if (initialPetitionPart2Response != null)
        {
            builder.AddContent(6, initialPetitionPart2Response.Petition);
            RenderTokenUsage(builder, 7, initialPetitionPart2Response);
        }
    }

    /// <summary>
    /// Step 3: the generated petition
    /// </summary>
    private void RenderPart3(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-lg-12");
        // Passing null for maxLength and false for showValidation leaves out the maxlength
        // attribute and the ValidationMessage. The textarea is still two-way bound to Petition.
        RenderTextField<InputTextArea>(builder, 2, "textAreaInput", "Petição", "textAreaInput", null, "min-height: 500px;",
            initialPetitionPart2Response.Petition, value => initialPetitionPart2Response.Petition = value,
            () => initialPetitionPart2Response.Petition, false);
        builder.CloseElement();

        // Token counts are rendered only when a step-two response exists.
        if (initialPetitionPart2Response != null)
        {
            RenderTokenUsage(builder, 3, initialPetitionPart2Response);
        }
    }

    /// <summary>
    /// Renders a labelled, bound input with an optional validation message
    /// </summary>
    private void RenderTextField<TInput>(RenderTreeBuilder builder, int sequence, string labelFor, string label, string id,
        string? maxLength, string? style, string value, Action<string> setValue, Expression<Func<string>> valueExpression,
        bool showValidation)
        where TInput : InputBase<string>
    {
        // Opening a region lets every caller pass its own sequence and reuse 0 to 12 inside.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group mb-3");
        builder.AddMarkupContent(2, $"<label for=\"{labelFor}\">{label}</label>");
        builder.OpenComponent<TInput>(3);
        builder.AddComponentParameter(4, "id", id);
        // The optional attributes are skipped when their value is null. The other frames keep
        // fixed numbers, so leaving out 5 or 7 does not shift anything else.
        if (maxLength != null)
        {
            builder.AddComponentParameter(5, "maxlength", maxLength);
        }
        builder.AddComponentParameter(6, "class", "form-control");
        if (style != null)
        {
            builder.AddComponentParameter(7, "style", style);
        }
        builder.AddComponentParameter(8, "Value", value);
        // Creating the callback with this as receiver makes the page re-render after each value
        // change.
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        // InputBase uses this expression to identify the field in the EditContext. The same
        // expression goes to ValidationMessage.For, so its messages match the input.
        builder.AddComponentParameter(10, "ValueExpression", valueExpression);
        builder.CloseComponent();
        if (showValidation)
        {
            builder.OpenComponent<ValidationMessage<string>>(11);
            builder.AddComponentParameter(12, "For", valueExpression);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A submit button that triggers the enclosing EditForm. The label "Gerar" is the same on both
    /// steps.
    /// </summary>
    private void RenderSubmitButton(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        // Blazor writes a boolean attribute when the value is true and leaves it out when false,
        // so the button is disabled only while a call runs.
        builder.AddAttribute(1, "disabled", isButtonDisable);
        builder.AddAttribute(2, "type", "submit");
        builder.AddAttribute(3, "class", "btn btn-primary mt-2");
        builder.AddContent(4, "Gerar");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders the token counts of the petition generation
    /// </summary>
    private static void RenderTokenUsage(RenderTreeBuilder builder, int sequence, InitialPetitionPart2ResponseDTO response)
    {
        // Shows the response's PromptTokens, CompletionTokens and TotalTokens as three labelled
        // paragraphs, in that order.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-lg-12 mt-2");
        builder.OpenElement(2, "p");
        builder.AddContent(3, "Total de tokens enviado: ");
        builder.AddContent(4, response.PromptTokens);
        builder.CloseElement();
        builder.OpenElement(5, "p");
        builder.AddContent(6, "Total de tokens recebido: ");
        builder.AddContent(7, response.CompletionTokens);
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddContent(9, "Total: ");
        builder.AddContent(10, response.TotalTokens);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    #endregion

    #region Toasts

    /// <summary>
    /// Appends to messages, which the Toasts component renders. Title defaults to empty, and
    /// autoHide defaults to false unless a caller passes true, as both handlers do.
    /// </summary>
    private void ShowMessage(BlazorBootstrap.ToastType toastType, string content, string title = "", bool autoHide = false)
    {
        messages.Add(CreateToastMessage(toastType, content, title, autoHide));
    }

    private BlazorBootstrap.ToastMessage CreateToastMessage(BlazorBootstrap.ToastType toastType, string content,
        string title, bool autoHide)
        => new BlazorBootstrap.ToastMessage
        {
            Title = title,
            Type = toastType,
            Message = content,
            AutoHide = autoHide,
        };

    #endregion

    /// <summary>
    /// Message to see error
    /// </summary>
    private string message { get; set; }

    /// <summary>
    /// List of messages
    /// </summary>
    private List<BlazorBootstrap.ToastMessage> messages = new();

    /// <summary>
    /// Provided by dependency injection. The default! only satisfies nullability until injection
    /// assigns it.
    /// </summary>
    [Inject]
    private IJuridicoApiService JuridicoApiService { get; set; } = default!;

    /// <summary>
    /// Handles the submission of the form and sends the to the api.
    /// </summary>
    private async Task HandleValidSubmit()
    {

        try
        {
            // These are set before the await, so the render Blazor performs when the handler first
            // yields already shows the spinner and the disabled button.
            showSpinner = true;
            isButtonDisable = true;

            // The ?? throw turns a null reply into an exception, so it takes the same catch path
            // as a failed request.
            initialPetitionResponse = await JuridicoApiService.CreateInitialPetition(petition) ?? throw new HttpRequestException();

            // The step changes only after a non-null response is stored, which keeps step two from
            // rendering with no model.
            showPart1 = false;
            showPart2 = true;
            showSpinner = false;
        }
        catch (Exception)
        {
            showSpinner = false;
            isButtonDisable = false;
            // A failed call, or one the service answers with nothing, keeps the form and shows the
            // error toast.
            ShowMessage(BlazorBootstrap.ToastType.Danger, Resource.Error, autoHide: true);
        }
        finally
        {
            // Runs on both paths, so after success the step-two button also starts enabled.
            isButtonDisable = false;
        }
    }

    /// <summary>
    /// Handles the submission of the form and sends the to the api.
    /// </summary>
    private async Task HandleValidFinalSubmit()
    {

        try
        {
            showSpinner = true;
            isButtonDisable = true;

            // Sends the step-one response object, including any edits the user made in step two.
            initialPetitionPart2Response = await JuridicoApiService.CreateInitialPetitionFinal(initialPetitionResponse) ?? throw new HttpRequestException();

            // Reached only on a non-null reply. Step three then reads Petition from this response.
            showPart2 = false;
            showPart3 = true;
            showSpinner = false;
        }
        catch (Exception)
        {
            // Failure leaves showPart2 true, so the edited fields stay on screen for another
            // attempt.
            showSpinner = false;
            isButtonDisable = false;
            ShowMessage(BlazorBootstrap.ToastType.Danger, Resource.Error, autoHide: true);
        }
        finally
        {
            // Clears the disabled flag whether the final call succeeded or failed.
            isButtonDisable = false;
        }
    }

}
