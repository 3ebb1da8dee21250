namespace CyraLia.Shared.DTOs
{
    /// <summary>
    /// The final draft with the language model's token counts.
    /// </summary>
    public class InitialPetitionPart2ResponseDTO
    {
        public string Petition { get; set; }
        public int PromptTokens { get; set; }
        public int CompletionTokens { get; set; }
        public int TotalTokens { get; set; }
    }
}
