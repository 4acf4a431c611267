/*
 * Looks up a program id by matching a policy number's first three characters against catalog
 * program codes, returning 0 when no code matches.
 */
using CysaRio.Helpers.Extensions;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Quoting.Framework.Services;
using System;
using System.Linq;

namespace CysaRio.Ralrolor.Processors
{
    public class PolicyNumberStrategy(CatalogService catalog) : IPolicyNumberStrategy
    {
        public int GetProgramId(string policyNumber)
        {
            var programs = catalog.GetPrograms();
            if (programs.IsNullOrEmpty())
                return 0;

            // Guards the Substring below, which needs at least three characters.
            if (policyNumber == null || policyNumber.Length < 3)
                return 0;

            string first_three = policyNumber.Substring(0, 3);
            // The first matching code wins, and programs with a null code never match.
            var programCode = programs.FirstOrDefault(X => X.Code?.Equals(first_three, StringComparison.CurrentCultureIgnoreCase) ?? false);

            return programCode?.ProgramId ?? 0;
        }
    }
}
