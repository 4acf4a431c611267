/*
 * Maps a Diamond agency onto the InsuranceOffice held in InsuranceAgent. The office is created on
 * first use, and later calls overwrite fields of the same object. A PO box fills the mailing
 * address; otherwise the street address fills the physical address. The chosen location then
 * receives the city, state and a zip cut to five characters. The first phone number, reduced to
 * its digits, and the first email become the contact details.
 */
using Diamond.Common.Objects.Policy.Agency;
using CysaRio.Helpers.Extensions;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Quoting.Framework.Entities;
using System.Linq;

namespace CysaRio.Ralrolor.Processors;

public class DiamondToAgentAdapter : IDiamondToAgencyOffice {
	public InsuranceOffice? InsuranceAgent { get; set; }



	public InsuranceOffice ConvertDiamondToAgencyOffice(Agency agency) {
		// Initialize the agent if not already done
		if (InsuranceAgent == null) {
			InsuranceAgent = new InsuranceOffice();
		}

		// Set basic agent information
		InsuranceAgent.OfficeCode = agency.Code;
		InsuranceAgent.OfficeName = agency.DisplayName;

		// This points at whichever location was filled, so the city, state and zip set below go
		// only to that one; the other location keeps whatever an earlier call left.
		Location address = null;

		// Handle mailing address
		if (!string.IsNullOrEmpty(agency.Address.POBox)) {
			if (InsuranceAgent.MailingAddress == null) {
				InsuranceAgent.MailingAddress = new Location();
			}

			address = InsuranceAgent.MailingAddress;
			InsuranceAgent.MailingAddress.Address1 = $"Box {agency.Address.POBox}";
		} else {
			// Handle physical address
			if (InsuranceAgent.PhysicalAddress == null) {
				InsuranceAgent.PhysicalAddress = new Location();
			}

			address = InsuranceAgent.PhysicalAddress;
			InsuranceAgent.PhysicalAddress.Address1 =
				$"{agency.Address.HouseNumber} {agency.Address.StreetName}";


			if (!string.IsNullOrWhiteSpace(agency.Address.ApartmentNumber)) {
				InsuranceAgent.PhysicalAddress.Address1 +=
					$" Apt {agency.Address.ApartmentNumber}";
			}
		}

		address!.City = agency.Address.City;
		address!.State = agency.Address.StateAbbreviation;
		address!.PostalCode = agency.Address.Zip;

		// A ZIP+4 such as "12345-6789" is cut to "12345"; shorter values are kept as they are.
		if (address!.PostalCode.Length > 5) {
			address!.PostalCode = address!.PostalCode.Substring(0, 5);
		}

		// Set contact information
		InsuranceAgent.ContactPhone =
			agency.Phones.ToList().FirstOrDefault()
				?.Number.RegexReplace("[^0-9]", "") ?? string.Empty;

		// As with the phone, an agency with no entries yields an empty string rather than null.
		InsuranceAgent.ContactEmail = agency.Emails.ToList().FirstOrDefault()?.Address ?? string.Empty;

		// The Diamond agency id is stored under the "DiamondId" metadata key.
		InsuranceAgent.Metadata.Set("DiamondId", agency.AgencyId);

		return InsuranceAgent;
	}
}
