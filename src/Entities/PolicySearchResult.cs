/*
 * One row of policy search results, the element type of every Search method in
 * IDiamondPersistence. Text fields start empty, except PhoneNumber, which stays null until code in
 * this assembly sets it.
 */
using System;

namespace CysaRio.Ralrolor.Entities
{
    public class PolicySearchResult
    {       
        
        public string ProducerCode { get; set; } = string.Empty;
        public string PolicyNumber { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public DateTime EffectiveDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string PolicyHolder {  get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public int DiamondId { get; set; }
        public DateTime? Birthdate { get; set; }
        public string PhoneNumber {  get; internal set; }
    }
}
