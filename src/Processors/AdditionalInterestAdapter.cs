/*
 * Converts a Diamond additional-interest list entry into the quoting framework's
 * AdditionalInterest by building one address line, mapping the numeric state id to an
 * abbreviation, and copying the city, zip, list id and display name.
 */
using Diamond.Common.Enums;
using Diamond.Common.Objects.Policy;
using AdditionalInterest = CysaRio.Quoting.Framework.Entities.AdditionalInterest;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Quoting.Framework.Entities;
using System;

namespace CysaRio.Ralrolor.Processors;
public class AdditionalInterestAdapter : IDiamondToAdditionalInterestAdapter {
	/// <summary>
	/// Returns the State enum name for the id, or an empty string when the id has no name or any
	/// exception is thrown; the name "CW" is returned as "IT".
	/// </summary>
	protected static string MapStates(int stateId) {
		try {
			var stateName = Enum.GetName(typeof(State), stateId) ?? string.Empty;

			if (stateName == "CW") stateName = "IT";

			return stateName;
		} catch {
			return string.Empty;
		}
	}

	public AdditionalInterest ConvertToAdditionalInterest(AdditionalInterestList addInterest) {
		AdditionalInterest newAddInt = new AdditionalInterest();

		// A PO box takes priority, and the house number, street and apartment are then ignored;
		// POBox "12" gives "POBox 12".
		if (!string.IsNullOrEmpty(addInterest.Address.POBox)) {
			newAddInt.Address1 = "POBox " + addInterest.Address.POBox;
		} else {
			newAddInt.Address1 = addInterest.Address.HouseNumber + " " + addInterest.Address.StreetName;
			if (!string.IsNullOrEmpty(addInterest.Address.ApartmentNumber)) {
				newAddInt.Address1 += " #" + addInterest.Address.ApartmentNumber;
			}
		}

		newAddInt.City = addInterest.Address.City;
		newAddInt.State = MapStates((int)addInterest.Address.StateId);
		newAddInt.PostalCode = addInterest.Address.Zip;

		newAddInt.DiamondId = (int)addInterest.AdditionalInterestListId;

		newAddInt.Name = addInterest.Name.DisplayName;

		return newAddInt;
	}
}
