using System.ComponentModel.DataAnnotations;

namespace CyraLia.Shared.DTOs
{
    /// <summary>
    /// The fields drafted from step 1, which the user reviews in step 2 before the final draft.
    /// </summary>
    public class InitialPetitionResponseDTO
    {
        [Required(ErrorMessage = "Tipo da ação é obrigatório")]
        public string TipoAcao { get; set; }

        [Required(ErrorMessage = "Teses jurídicas é obrigatório")]
        public string FundamentosJuridicos { get; set; }

        [Required(ErrorMessage = "Juizo é obrigatório")]
        public string ForoCompetente { get; set; }

        [Required(ErrorMessage = "Valor é obrigatório")]
        public string Valor { get; set; }

        [Required(ErrorMessage = "Provas é obrigatório")]
        public string Provas { get; set; }
    }
}
