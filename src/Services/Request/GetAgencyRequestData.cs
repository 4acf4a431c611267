/*
 * Identifies an agency by a numeric id and by a code string.
 */
namespace CysaRio.Ralrolor.Services.Request;

public class GetAgencyRequestData
{
    public int AgencyId { get; set; }
    public string AgencyCode { get; set; }
}
