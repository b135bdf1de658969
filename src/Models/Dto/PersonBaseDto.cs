/*
 * Holds the identity, postal address and contact fields that ContactDto and DelegateDto share
 * through inheritance. Apart from Id and Tags, every field is a plain string. Nothing here checks
 * formats or requires a value, and Tags may be null.
 */
namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class PersonBaseDto
    {
        public int Id { get; set; }
        public string Gender { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Street { get; set; }
        public string StreetComplement { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string LanguageCode { get; set; }
        public string Phone { get; set; }
        public string Cellular { get; set; }
        public string Email { get; set; }
        public string Comments { get; set; }
        public string[] Tags { get; set; }
    }
}
