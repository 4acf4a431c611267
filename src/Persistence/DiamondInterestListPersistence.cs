/*
 * Writes additional interests through the Diamond provider and reads additional interest lists
 * back by id. Adding sends the interest's fields and stores the returned list id on the passed-in
 * object.
 */
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Ralrolor.Provider;
using CysaRio.Quoting.Framework.Entities;
using Newtonsoft.Json;
using Diamond.Common.Enums;
using Diamond.Common.Objects.Policy;
using AdditionalInterest = CysaRio.Quoting.Framework.Entities.AdditionalInterest;
using SaveAIListResponse = Diamond.SDK.Services.Messages.AdditionalInterestService.SaveAIList.Response;
using LoadForIdResponse = Diamond.SDK.Services.Messages.AdditionalInterestService.LoadForId.Response;

namespace CysaRio.Ralrolor.Persistence
{
    public class DiamondInterestListPersistence : IDiamondInterestListPersistence
    {
        private readonly IDiamondProvider provider;

        public DiamondInterestListPersistence(IDiamondProvider provider)
        {
            this.provider = provider;
        }

        public void AddAdditionalInterest(AdditionalInterest interest)
        {
            // The parse ignores case and also accepts a numeric string; a null or unknown state
            // throws here, before the provider is called.
            var state = (int)System.Enum.Parse(typeof(State), interest.State, true);

            var responseObject = JsonConvert.DeserializeObject<SaveAIListResponse>(provider.AddAdditionalInterest(
                interest.Name, interest.Address1, string.Empty,
                interest.City, state, interest.PostalCode));

            // This mutates the caller's object, so the caller sees DiamondId once the method
            // returns.
            interest.DiamondId = responseObject.ResponseData.AdditionalInterestList.AdditionalInterestListId.Id;
        }

        public AdditionalInterestList GetAdditionalInterestAsDiamondObject(int additionalInterestListId)
        {
            // Any exception, whether from the provider or from the JSON, gives null, the same
            // result as a missing response or list.
            try
            {
                return JsonConvert.DeserializeObject<LoadForIdResponse>(provider.GetAdditionalInterest(additionalInterestListId))?.ResponseData?.AdditionalInterestList;
            }
            catch
            {
                return null;
            }
        }
    }
}
