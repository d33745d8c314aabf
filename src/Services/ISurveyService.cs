/*
 * Fetches the surveys for an organisation code and ABLEVersion, with an optional role name that
 * defaults to null.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;

namespace ABLEWeb.Services;

public interface ISurveyService
{
    Task<IEnumerable<Survey>> GetSurveysAsync(string organisationCode, ABLEVersion ableVersion, string roleName = null, CancellationToken cancellationToken = default);
}
