/*
 * Declares handler types for showing a section on, and updating, the table of contents.
 */
namespace Docunet.Services
{
    public delegate void ShowSectionOnTOC(object sender, ShowSectionArgs e);

    public delegate void UpdateTOC(object sender, UpdateTOCArgs e);
}
