using System.ComponentModel.DataAnnotations;

namespace CyraLia.Shared.DTOs
{
    /// <summary>
    /// Step 1 of a draft: the parties and the facts, as the user types them.
    /// </summary>
    public class InitialPetitionPart1DTO
    {
        [Required(ErrorMessage = "Autor é obrigatório")]
        public string Author { get; set; }

        [Required(ErrorMessage = "Réu é obrigatório")]
        public string Defendant { get; set; }

        [Required(ErrorMessage = "Resumo dos fatos é obrigatório")]
        public string FactsSummary { get; set; }
    }
}
