/*
 * Wraps the single quote to be saved, rated and issued.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.Ralrolor.Services.Request;

public class SaveRateIssueRequest
{
    public Quote Quote { get; set; }
}
