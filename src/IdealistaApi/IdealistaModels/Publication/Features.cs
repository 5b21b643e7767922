/*
 * Describes property features for an Idealista listing. Nearly every value is nullable, so an
 * unset feature stays null instead of reading as false or zero. The only non-nullable value is
 * EnergyCertificateRating, which defaults to its first member, A. An unset rating is therefore
 * indistinguishable from a real A.
 */
using IdealistaApi.Models.Enums;

namespace IdealistaApi.IdealistaModels.Publication
{
    /// <summary>
    /// Caratteristiche dell'immobile pubblicate su Idealista
    /// </summary>
    public class Features
    {
        public int? AreaConstructed { get; set; }
        public int? AreaUsable { get; set; }
        public bool? Balcony { get; set; }
        public int? BathroomNumber { get; set; }
        public int? BuiltYear { get; set; }
        public bool? ConditionedAir { get; set; }
        public string Conservation { get; set; }
        public bool? Doorman { get; set; }
        public bool? Duplex { get; set; }
        public string Equipment { get; set; }
        public decimal? EnergyCertificatePerformance { get; set; }
        public string EnergyCertificateLaw { get; set; }
        /// <summary>
        /// This property is a non-nullable enum, whereas the emissions rating just below it is a
        /// free string.
        /// </summary>
        public EnergyCertificateRating EnergyCertificateRating { get; set; }
        public string EnergyCertificateEmissionsRating { get; set; }
        public decimal? EnergyCertificateEmissionsValue { get; set; }
        public bool? IsInTopFloor { get; set; }
        public bool? Garden { get; set; }
        public bool? HandicappedAdaptedAccess { get; set; }
        public bool? HandicappedAdaptedUse { get; set; }
        public bool? LiftAvailable { get; set; }
        public bool? OrientationNorth { get; set; }
        public bool? OrientationSouth { get; set; }
        public bool? OrientationWest { get; set; }
        public bool? OrientationEast { get; set; }
        public bool? ParkingAvailable { get; set; }
        /// <summary>
        /// ParkingIncludedInPrice and ParkingPrice are independent fields, so nothing in this type
        /// ties a price to the flag.
        /// </summary>
        public bool? ParkingIncludedInPrice { get; set; }
        public decimal? ParkingPrice { get; set; }
        public bool? Penthouse { get; set; }
        public bool? PetsAllowed { get; set; }
        public int? TenantNumber { get; set; }
        public bool? RecommendedForChildren { get; set; }
        public bool? Pool { get; set; }
        public int? Rooms { get; set; }
        public bool? Storage { get; set; }
        public bool? Studio { get; set; }
        public bool? Terrace { get; set; }
        public bool? Wardrobes { get; set; }
        public string WindowsLocation { get; set; }
        public string HeatingType { get; set; }
        public decimal? PriceCommunity { get; set; }
        public int? DepositMonths { get; set; }
        public decimal? PriceReferenceIndex { get; set; }
        /// <summary>
        /// The auction fields match the Tribunale and hearing-date fields of the Asta model.
        /// </summary>
        public bool? IsAuction { get; set; }
        public decimal? MinAuctionBidIncrement { get; set; }
        public decimal? AuctionDeposit { get; set; }
        /// <summary>
        /// AuctionDate is a string, so its format is not enforced by the type.
        /// </summary>
        public string AuctionDate { get; set; }
        public string AuctionTribunal { get; set; }
        public string CurrentOccupation { get; set; }
        public string GardenType { get; set; }
        public string ParkingSpaceCapacity { get; set; }
        public decimal? ParkingSpaceArea { get; set; }
        public bool? OutdoorParkingSpaceAvailable { get; set; }
        public string OutdoorParkingSpaceType { get; set; }
        public int? OutdoorParkingSpaceNumber { get; set; }
        public bool? HiddenPrice { get; set; }
        /// <summary>
        /// The short-term fields are separate nullable values, and nothing here requires a license
        /// or seasonal prices when ShortTerm is true.
        /// </summary>
        public bool? ShortTerm { get; set; }
        public string ShortTermLicense { get; set; }
        public decimal? LowSeasonPrice { get; set; }
        public decimal? HighSeasonPrice { get; set; }
    }
}
