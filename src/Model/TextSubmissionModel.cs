/*
 * Form model for one required text field that validation limits to 5000 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace CyraLia.Web.Model
{
    public class TextSubmissionModel
    {
        [Required]
        [StringLength(5000, ErrorMessage = "The text cannot exceed 5000 characters.")]
        public string TextContent { get; set; }
    }
}
