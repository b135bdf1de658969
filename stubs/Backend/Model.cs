// Stand-in for the app's servers: the data they hold, read from seed.json (dates there are offsets from today).
namespace Backend;

public class Seed
{
    public Settings Settings { get; set; }
    public List<Login> Logins { get; set; } = new();
    public List<Person> Delegates { get; set; } = new();
    public List<Contact> Contacts { get; set; } = new();
    public List<Kit> Kits { get; set; } = new();
    public List<Demo> Demos { get; set; } = new();
    public List<TurnoverRow> Turnovers { get; set; } = new();
    public List<ChallengeTemplate> Challenges { get; set; } = new();
    public List<Vic> Vics { get; set; } = new();
    public List<Article> Articles { get; set; } = new();
    public List<Post> Posts { get; set; } = new();
    public Dictionary<string, string> Blobs { get; set; } = new();
}

public class Settings
{
    public string SigningKey { get; set; }
    public string Issuer { get; set; }
    public string Audience { get; set; }
    public int AccessTokenLifetimeSeconds { get; set; }
    public List<Client> Clients { get; set; } = new();
    public int PostsPageSize { get; set; }
    public double WarningRatio { get; set; }
    public Dictionary<string, double> EarningRates { get; set; } = new();
    public double SunPointsThreshold { get; set; }
    public int DefaultMinVersionToRun { get; set; }
    public string IntranetUrl { get; set; }
    public DateTime LastResourceUpdateDate { get; set; }
}

public class Client
{
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
}

public class Login
{
    public string UserName { get; set; }
    public string Password { get; set; }
    public List<string> UserIds { get; set; } = new();
    public string DefaultUserId { get; set; }
    public bool Support { get; set; }
}

public class PersonBase
{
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

/// <summary>A delegate (any role): user ids are "FR1001", the numeric part is the delegate id.</summary>
public class Person : PersonBase
{
    public string UserId { get; set; }
    public int Type { get; set; }
    public bool IsActive { get; set; }
    public bool IsBlocked { get; set; }
    public bool IsPerformingVics { get; set; }
    public string Language { get; set; }
    public int CdgId { get; set; }
    public int RsId { get; set; }
    public int CompanyId { get; set; }
    public int GodmotherId { get; set; }
    public int MinVersionToRun { get; set; }
    public string ProfileImage { get; set; }

    public int Num => int.Parse(UserId.Substring(2));
    public string Country => UserId.Substring(0, 2);
    public string FullName => $"{FirstName} {LastName}";
}

public class Contact : PersonBase
{
    public int Id { get; set; }
    public string OwnerUserId { get; set; }
    public short TypeId { get; set; }
    public DateTime? Birthday { get; set; }
}

public class Kit
{
    public string Code { get; set; }
    public int CdgId { get; set; }
}

public class Demo
{
    public int Id { get; set; }
    public string UserId { get; set; }
    public int DayOffset { get; set; }
    public int Hour { get; set; }
    public int Minute { get; set; }
    public DateTime DemoDate { get; set; }
    public short StatusId { get; set; }
    public string Kit { get; set; }
    public string Shop { get; set; }
    public bool IsTemporary { get; set; }
    public int? OrderId { get; set; }
    public short OrderStatusId { get; set; }
    public string ProspectName { get; set; }
    public int ContactId { get; set; }
}

public class TurnoverRow
{
    public string UserId { get; set; }
    public int MonthOffset { get; set; }
    public int Period { get; set; }
    public double Turnover { get; set; }
    public double Forecast { get; set; }
    public int Demos { get; set; }
    public double Vip { get; set; }
}

public class ChallengeTemplate
{
    public int ChallengeId { get; set; }
    public int Index { get; set; }
    public int DelegateType { get; set; }
    public int ChallengeType { get; set; }
    public string Scope { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public List<TargetRow> Targets { get; set; } = new();
    public List<EarningRow> Earnings { get; set; } = new();
}

public class TargetRow
{
    public int Type { get; set; }
    public double Value { get; set; }
}

public class EarningRow
{
    public int Type { get; set; }
    public double Value { get; set; }
    public string Description { get; set; }
}

public class Vic
{
    public string UserId { get; set; }
    public int VicNumber { get; set; }
    public int StartDayOffset { get; set; }
    public int DurationDays { get; set; }
    public double Target { get; set; }
}

public class Article
{
    public string GroupCode { get; set; }
    public string Label { get; set; }
    public string Price { get; set; }
    public string PictureRef { get; set; }
    public bool IsTemporary { get; set; }
    public bool IsEngravable { get; set; }
    public short CategoryId { get; set; }
    public bool IsNew { get; set; }
    public short TypeId { get; set; }
    public List<ArticleDetail> Details { get; set; } = new();
}

public class ArticleDetail
{
    public string Code { get; set; }
    public string Label { get; set; }
    public double Price { get; set; }
    public int Stock { get; set; }
    public string CatalogPage { get; set; }
    public bool IsLSC { get; set; }
    public bool IsInCatalog { get; set; }
    public bool IsInCollection { get; set; }
    public bool IsSales { get; set; }
    public int EtaDayOffset { get; set; }
}

public class Post
{
    public int Id { get; set; }
    public string AuthorUserId { get; set; }
    public int MinutesAgo { get; set; }
    public DateTime PublishDate { get; set; }
    public DateTime LastUpdateDate { get; set; }
    public string Content { get; set; }
    public short TypeId { get; set; }
    public short TargetId { get; set; }
    public bool IsPushEnabled { get; set; }
    public int PushCount { get; set; }
    public int ChallengeId { get; set; }
    public List<Media> Medias { get; set; } = new();
    public List<string> Likes { get; set; } = new();
    public List<Comment> Comments { get; set; } = new();
}

public class Media
{
    public int Id { get; set; }
    public short TypeId { get; set; }
    public string Filename { get; set; }
}

public class Comment
{
    public int Id { get; set; }
    public string AuthorUserId { get; set; }
    public string Content { get; set; }
    public int MinutesAgo { get; set; }
    public DateTime PublishDate { get; set; }
    public DateTime LastUpdateDate { get; set; }
    public List<Media> Medias { get; set; } = new();
    public List<string> Likes { get; set; } = new();
}

// What the app sends (PostDtoUpdate, PostCommentDtoUpdate, PostMediaDto).
public class PostIn
{
    public string Content { get; set; }
    public short TypeId { get; set; }
    public short TargetId { get; set; }
    public bool IsPushEnabled { get; set; }
    public List<MediaIn> Medias { get; set; } = new();
}

public class CommentIn
{
    public string Content { get; set; }
    public List<MediaIn> Medias { get; set; } = new();
}

public class MediaIn
{
    public int Id { get; set; }
    public short TypeId { get; set; }
    public string Filename { get; set; }
    public bool IsDeleted { get; set; }
    public bool IsNew { get; set; }
}

public class ApiError : Exception
{
    public int Status { get; }
    public ApiError(int status, string message) : base(message) { Status = status; }
}
