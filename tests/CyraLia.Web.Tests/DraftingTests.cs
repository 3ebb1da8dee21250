/*
 * Drives the two drafting pages and the history page through the fake API with a signed-in
 * session. The constructor routes the two OpenAi paths to fixed answers, and a test that needs
 * other behaviour replaces Api.Respond before rendering. The two-step theory checks step 1's
 * request body and bearer header, that the drafted fields fill the step 2 form, that an edited
 * value reaches the final call, and that the petition and token counts appear. Other tests cover
 * failed calls, validation that blocks a request, a 401 retried with the refresh token, a refused
 * refresh that clears storage, and the history table.
 */
using System.Net;
using System.Text.Json;
using Bunit;
using CyraLia.Shared.DTOs;
using CyraLia.Shared.Resources;
using CyraLia.Web.Pages;
using Microsoft.AspNetCore.Components;
using Xunit;

namespace CyraLia.Web.Tests;

public class DraftingTests : ClientTest
{
    /// <summary>
    /// Step 1 answer. Its field values are what the step 2 inputs and textareas are expected to
    /// show, in this order.
    /// </summary>
    private static readonly InitialPetitionResponseDTO Drafted = new()
    {
        TipoAcao = "Ação de cobrança",
        FundamentosJuridicos = "Art. 186 do Código Civil",
        ForoCompetente = "Foro de Campinas",
        Valor = "R$ 1.500,00",
        Provas = "Recibos"
    };

    /// <summary>
    /// Final answer. Its three token counts are matched against the labelled totals in the page
    /// markup.
    /// </summary>
    private static readonly InitialPetitionPart2ResponseDTO Final = new()
    {
        Petition = "EXCELENTÍSSIMO SENHOR JUIZ, Ana propõe ação de cobrança.",
        PromptTokens = 12,
        CompletionTokens = 30,
        TotalTokens = 42
    };

    public DraftingTests()
    {
        SignIn();
        Api.Respond = request => request.RequestUri!.AbsolutePath switch
        {
            "/api/v1/OpenAi/CreateInitialPetition" => Json(Drafted),
            "/api/v1/OpenAi/CreateInitialPetitionFinal" => Json(Final),
            _ => new HttpResponseMessage(HttpStatusCode.NotFound)
        };
    }

    /// <summary>
    /// Renders a page from a runtime Type so the same theories run on both drafting pages. The
    /// result is typed as IComponent because the page type is known only at run time.
    /// </summary>
    private IRenderedComponent<IComponent> RenderPage(Type page) =>
        Render(builder =>
        {
            builder.OpenComponent(0, page);
            builder.CloseComponent();
        });

    /// <summary>
    /// Picks the two name fields by id and uses the only textarea on step 1. Submitting sends the
    /// single step 1 request.
    /// </summary>
    private static void FillStep1(IRenderedComponent<IComponent> cut)
    {
        cut.Find("input#Author").Change("Ana");
        cut.Find("input#Defendant").Change("Loja X");
        cut.Find("textarea").Change("A loja cobrou duas vezes.");
        cut.Find("form").Submit();
    }

    [Theory]
    [InlineData(typeof(InitialPetition))]
    [InlineData(typeof(Contestacao))]
    public void Drafting_goes_through_both_steps(Type page)
    {
        var cut = RenderPage(page);

        FillStep1(cut);

        // Single requires exactly one request, so any extra call during step 1 fails here.
        var (step1, body1) = Api.Requests.Single();
        Assert.Equal("/api/v1/OpenAi/CreateInitialPetition", step1.RequestUri!.AbsolutePath);
        Assert.Equal("Bearer token-1", step1.Headers.Authorization!.ToString());
        // Compared as an exact string, so the property names and their order in the serialized
        // request matter.
        Assert.Equal("{\"Author\":\"Ana\",\"Defendant\":\"Loja X\",\"FactsSummary\":\"A loja cobrou duas vezes.\"}", body1);
        // Step 2 shows three inputs and two textareas. A textarea's text may sit in its value
        // attribute or in its content depending on how it renders, hence the fallback.
        Assert.Equal(["Ação de cobrança", "Foro de Campinas", "R$ 1.500,00"], cut.FindAll("input").Select(i => i.GetAttribute("value")));
        Assert.Equal(["Art. 186 do Código Civil", "Recibos"], cut.FindAll("textarea").Select(t => t.GetAttribute("value") ?? t.TextContent));

        // Index 2 is the value field, following the input order checked above.
        cut.FindAll("input")[2].Change("R$ 2.000,00");
        cut.Find("form").Submit();

        var (step2, body2) = Api.Requests[1];
        Assert.Equal("/api/v1/OpenAi/CreateInitialPetitionFinal", step2.RequestUri!.AbsolutePath);
        // The final call sends the step 2 model back, so the untouched field keeps its drafted
        // value and only the edited one changes.
        var reviewed = JsonSerializer.Deserialize<InitialPetitionResponseDTO>(body2)!;
        Assert.Equal("Ação de cobrança", reviewed.TipoAcao);
        Assert.Equal("R$ 2.000,00", reviewed.Valor);
        var petition = cut.Find("textarea");
        Assert.Equal(Final.Petition, petition.GetAttribute("value") ?? petition.TextContent);
        Assert.Contains("Total de tokens enviado: 12", cut.Markup);
        Assert.Contains("Total de tokens recebido: 30", cut.Markup);
        Assert.Contains("Total: 42", cut.Markup);
    }

    [Theory]
    [InlineData(typeof(InitialPetition))]
    [InlineData(typeof(Contestacao))]
    public void A_failed_request_keeps_the_step_and_shows_the_error_toast(Type page)
    {
        // Answers are taken in request order: the first submit gets a 500, the second a valid
        // draft, and the third a thrown exception. This covers a server error, a success and a
        // network failure in turn.
        var answers = new Queue<Func<HttpResponseMessage>>([
            () => new HttpResponseMessage(HttpStatusCode.InternalServerError),
            () => Json(Drafted),
            () => throw new HttpRequestException("sem rede")]);
        Api.Respond = _ => answers.Dequeue()();
        var cut = RenderPage(page);

        FillStep1(cut);

        // After the 500 the page stays on step 1, keeps the typed value and enables the submit
        // button again.
        Assert.Equal("Ana", cut.Find("input#Author").GetAttribute("value"));
        Assert.Equal(Resource.Error, cut.Find(".toast-danger .toast-body").TextContent);
        Assert.False(cut.Find("button[type=submit]").HasAttribute("disabled"));

        // Resubmits step 1, which now succeeds. The step 2 edit is then submitted, and the handler
        // throws.
        cut.Find("form").Submit();
        cut.FindAll("input")[2].Change("R$ 2.000,00");
        cut.Find("form").Submit();

        // Three requests in all. The step 2 edit survives the thrown exception, and a second error
        // toast is shown.
        Assert.Equal(3, Api.Requests.Count);
        Assert.Equal("R$ 2.000,00", cut.FindAll("input")[2].GetAttribute("value"));
        Assert.Equal(2, cut.FindAll(".toast-danger").Count);
    }

    [Fact]
    public void An_empty_step_1_field_stops_the_request()
    {
        // Only the author is filled, so validation must block the submit before any request is
        // made.
        var cut = Render<InitialPetition>();

        cut.Find("input#Author").Change("Ana");
        cut.Find("form").Submit();

        Assert.Empty(Api.Requests);
        Assert.Equal(["Réu é obrigatório", "Resumo dos fatos é obrigatório"], cut.FindAll(".validation-message").Select(m => m.TextContent));
    }

    [Fact]
    public void A_401_is_retried_with_the_refresh_token_and_the_new_pair_is_stored()
    {
        // The first call has no RefreshToken header and gets a 401. The retry must carry the
        // stored refresh token, and its NT and NRT response headers carry the new token pair.
        Api.Respond = request =>
        {
            if (!request.Headers.TryGetValues("RefreshToken", out var refresh))
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            Assert.Equal("refresh-1", refresh.Single());
            var response = Json(Drafted);
            response.Headers.Add("NT", "token-2");
            response.Headers.Add("NRT", "refresh-2");
            return response;
        };
        var cut = RenderPage(typeof(InitialPetition));

        FillStep1(cut);

        // Two requests are made: the refused one and the retry. The page then shows the draft from
        // the retry.
        Assert.Equal(2, Api.Requests.Count);
        Assert.Equal("token-2", Storage.Items["Token"]);
        Assert.Equal("refresh-2", Storage.Items["RefreshToken"]);
        Assert.Equal("Ação de cobrança", cut.Find("input").GetAttribute("value"));
    }

    [Fact]
    public void A_refused_refresh_signs_the_user_out()
    {
        // Every request gets a 401, including the retry that carries the refresh token.
        Api.Respond = _ => new HttpResponseMessage(HttpStatusCode.Unauthorized);

        // History loads on render, so its first request and the refresh retry both happen without
        // any user action.
        Render<History>();

        Assert.Equal(2, Api.Requests.Count);
        Assert.Equal("refresh-1", Api.Requests[1].Request.Headers.GetValues("RefreshToken").Single());
        // Once the retry is refused, storage is left fully empty, which is the signed-out state.
        Assert.Empty(Storage.Items);
    }

    [Fact]
    public void History_lists_the_entries_with_their_dates()
    {
        Api.Respond = _ => Json(new List<HistoryDTO>
        {
            new() { Title = "Ação de cobrança", CreatedOn = new DateTime(2024, 3, 7, 15, 30, 0) },
            new() { Title = "Contestação de Loja X", CreatedOn = new DateTime(2024, 2, 1) }
        });

        var cut = Render<History>();

        Assert.Equal("/api/v1/History", Api.Requests.Single().Request.RequestUri!.AbsolutePath);
        // Only the first two cells of each row are compared: the title and the date.
        var rows = cut.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td").Take(2).Select(c => c.TextContent));
        // Dates appear as day/month/year and the time of day is dropped.
        Assert.Equal([["Ação de cobrança", "07/03/2024"], ["Contestação de Loja X", "01/02/2024"]], rows);
    }

    [Fact]
    public void History_says_when_there_are_no_entries()
    {
        Api.Respond = _ => Json(new List<HistoryDTO>());

        var cut = Render<History>();

        // An empty list gives one placeholder cell instead of rows.
        Assert.Equal("Nenhum item no momento", cut.Find("tbody td").TextContent);
    }
}
