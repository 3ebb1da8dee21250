// Part of the stand-in for the backend API (see Program.cs). The language model is not rebuilt:
// this plain stand-in drafts every answer from the request's own text, and counts as tokens the
// words sent and the words written back.
using System.Text.RegularExpressions;
using CyraLia.Shared.DTOs;

namespace ApiStandIn
{
    public static partial class Drafting
    {
        [GeneratedRegex(@"\S+")]
        private static partial Regex Word();

        [GeneratedRegex(@"R\$\s?\d[\d.]*(,\d{2})?")]
        private static partial Regex Amount();

        public static int CountWords(params string[] texts) => texts.Sum(text => Word().Count(text ?? ""));

        public static ChatResultResponse Reply(List<ChatMessageDTO> messages)
        {
            var last = messages.LastOrDefault(m => m.Role == "user") ?? messages.LastOrDefault();
            return new ChatResultResponse
            {
                Content = last == null
                    ? "Nenhuma mensagem recebida."
                    : $"Sobre \"{last.Content}\": considerando as {messages.Count} mensagem(ns) desta conversa, "
                      + "recomenda-se reunir os documentos que comprovem o que foi dito e avaliar o prazo aplicável."
            };
        }

        public static InitialPetitionResponseDTO Fields(InitialPetitionPart1DTO data)
        {
            var amount = Amount().Match(data.FactsSummary ?? "");
            return new InitialPetitionResponseDTO
            {
                TipoAcao = $"Ação de indenização de {data.Author} em face de {data.Defendant}",
                FundamentosJuridicos = $"{data.Author} sustenta que {data.Defendant} lhe causou prejuízo, conforme os fatos: "
                    + $"{data.FactsSummary} Tais fatos configuram ato ilícito (arts. 186 e 927 do Código Civil) e geram o dever de indenizar.",
                ForoCompetente = $"Foro do domicílio de {data.Author}",
                Valor = amount.Success ? amount.Value : "A ser arbitrado pelo juízo",
                Provas = $"Documentos, testemunhas e demais meios de prova que demonstrem: {data.FactsSummary}"
            };
        }

        public static InitialPetitionPart2ResponseDTO Petition(InitialPetitionResponseDTO data)
        {
            var petition = $"EXCELENTÍSSIMO(A) SENHOR(A) JUIZ(A) DE DIREITO ({data.ForoCompetente})\n\n"
                + $"{data.TipoAcao}\n\n"
                + $"DOS FUNDAMENTOS JURÍDICOS\n{data.FundamentosJuridicos}\n\n"
                + $"DAS PROVAS\n{data.Provas}\n\n"
                + $"DO VALOR DA CAUSA\nDá-se à causa o valor de {data.Valor}.\n\n"
                + "Nestes termos, pede deferimento.";
            var promptTokens = CountWords(data.TipoAcao, data.FundamentosJuridicos, data.ForoCompetente, data.Valor, data.Provas);
            var completionTokens = CountWords(petition);
            return new InitialPetitionPart2ResponseDTO
            {
                Petition = petition,
                PromptTokens = promptTokens,
                CompletionTokens = completionTokens,
                TotalTokens = promptTokens + completionTokens
            };
        }
    }
}
