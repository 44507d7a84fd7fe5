using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;

namespace GALREVAN.UsersMng.ImportExportApis.Models;

/// <summary>
/// Form body holding the uploaded rights file, required before the action runs.
/// </summary>
public class RightJsonImportRequestModel
{
    [Required]
    public IFormFile File { get; set; }
}
