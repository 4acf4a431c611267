/*
 * Carries a quote along with company and line-of-business ids for submitting an application.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.Ralrolor.Services.Request;

public class SubmitApplicationRequest
{
    public Quote Quote { get; set; }
    public int CompanyId { get; set; }
    public int LobId { get; set; }
}
