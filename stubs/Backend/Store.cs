// Stand-in for the app's servers: the in-memory state and what the mobile API computes from it.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;

namespace Backend;

public class Store
{
    // Role numbers as the app's DelegateType orders them (target choices 10, 20, 30, 40).
    public const int Delegate = 10, Cdg = 20, Rs = 30, Company = 40;
    // Demo statuses the app sends: 1 affected (with a kit), 2 to be affected, 3 refused.
    public const short Affected = 1, ToBeAffected = 2, Refused = 3;
    // VicDataDto.Status, read by the app as ChallengeStatus.
    public const int VicOngoing = 1, VicSucceed = 2, VicFailed = 3;

    public Settings Settings { get; }
    public List<Login> Logins { get; }
    public Dictionary<string, Person> People { get; }
    public List<Contact> Contacts { get; }
    public List<Kit> Kits { get; }
    public List<Demo> Demos { get; }
    public List<TurnoverRow> Turnovers { get; }
    public List<ChallengeTemplate> Challenges { get; }
    public List<Vic> Vics { get; }
    public List<Article> Articles { get; }
    public List<Post> Posts { get; }
    public ConcurrentDictionary<string, byte[]> Blobs { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Refresh token to user name; a used token is removed.</summary>
    public ConcurrentDictionary<string, string> RefreshTokens { get; } = new();
    /// <summary>Per login: the user id whose profile was loaded last (the one the app acts as).</summary>
    public ConcurrentDictionary<string, string> Acting { get; } = new();
    public object Lock { get; } = new();
    int _nextPostId, _nextCommentId, _nextMediaId;

    public static DateTime Now => DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
    public static int CurrentPeriod => Now.Year * 100 + Now.Month;

    public Store(Seed seed)
    {
        Settings = seed.Settings;
        Logins = seed.Logins;
        People = seed.Delegates.ToDictionary(p => p.UserId, StringComparer.OrdinalIgnoreCase);
        Contacts = seed.Contacts;
        Kits = seed.Kits;
        Demos = seed.Demos;
        Turnovers = seed.Turnovers;
        Challenges = seed.Challenges;
        Vics = seed.Vics;
        Articles = seed.Articles;
        Posts = seed.Posts;

        var today = Now.Date;
        foreach (var d in Demos)
        {
            d.DemoDate = today.AddDays(d.DayOffset).AddHours(d.Hour).AddMinutes(d.Minute);
        }
        var month = new DateTime(today.Year, today.Month, 1);
        foreach (var t in Turnovers)
        {
            var m = month.AddMonths(t.MonthOffset);
            t.Period = m.Year * 100 + m.Month;
        }
        var now = Now;
        int postId = 0, commentId = 0, mediaId = 0;
        foreach (var p in Posts.OrderByDescending(o => o.MinutesAgo))
        {
            p.Id = ++postId;
            p.PublishDate = p.LastUpdateDate = now.AddMinutes(-p.MinutesAgo);
            foreach (var m in p.Medias) { m.Id = ++mediaId; }
            foreach (var c in p.Comments)
            {
                c.Id = ++commentId;
                c.PublishDate = c.LastUpdateDate = now.AddMinutes(-c.MinutesAgo);
            }
        }
        _nextPostId = postId; _nextCommentId = commentId; _nextMediaId = mediaId;
        foreach (var b in seed.Blobs)
        {
            Blobs[b.Key] = Convert.FromBase64String(b.Value);
        }
    }

    public static Store Load(string path)
    {
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        return new Store(JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), options));
    }

    public static int Num(string userId) => int.Parse(userId.Substring(2));

    public Person Find(string userId) => userId != null && People.TryGetValue(userId, out var p) ? p : null;

    /// <summary>The delegate with this numeric id, preferring the given country.</summary>
    public Person FindByNum(int id, string country)
        => People.Values.Where(p => p.Num == id).OrderBy(p => p.Country == country ? 0 : 1).FirstOrDefault();

    #region Profile

    public object Profile(Person p, string baseUrl)
    {
        return new
        {
            appConfig = new
            {
                minVersionToRun = Math.Max(p.MinVersionToRun, Settings.DefaultMinVersionToRun),
                mustInvalidateCache = false,
                newsBlobPath = baseUrl + "/blobs/news",
                profileImagePath = baseUrl + "/blobs/profiles",
                intranetUrl = Settings.IntranetUrl,
                articlePicturePath = baseUrl + "/blobs/articles",
                lastResourceUpdateDate = Settings.LastResourceUpdateDate
            },
            userData = new
            {
                userId = p.UserId,
                delegateId = p.Num,
                delegateType = p.Type,
                fullName = p.FullName,
                profileImage = p.ProfileImage,
                isPerformingVics = p.IsPerformingVics,
                language = p.Language,
                cdgId = p.CdgId,
                rsId = p.RsId,
                companyId = p.CompanyId,
                isActive = p.IsActive,
                lastChallengeId = LastChallengeId(p),
                roles = RolesOf(p)
            },
            dashboardResponse = Dashboard(p, CurrentPeriod),
            currentPeriod = CurrentPeriod
        };
    }

    static List<string> RolesOf(Person p)
    {
        var roles = new List<string>();
        if (p.Type >= Delegate) roles.Add("Delegate");
        if (p.Type >= Cdg) roles.Add("Cdg");
        if (p.Type >= Rs) roles.Add("Rs");
        if (p.Type >= Company) roles.Add("Company");
        return roles;
    }

    /// <summary>The highest monthly challenge of the user's own role reached last month, 0 for none.</summary>
    int LastChallengeId(Person p)
    {
        var last = new DateTime(Now.Year, Now.Month, 1).AddMonths(-1);
        var period = last.Year * 100 + last.Month;
        var type = OwnRole(p);
        var done = Scope(p, type).Sum(u => Row(u, period)?.Turnover ?? 0);
        return Challenges.Where(c => c.Scope == "month" && c.DelegateType == type && TurnoverTarget(c) <= done)
            .OrderBy(TurnoverTarget).Select(c => c.ChallengeId).LastOrDefault();
    }

    static int OwnRole(Person p) => p.Type >= Company ? Company : p.Type >= Rs ? Rs : p.Type >= Cdg ? Cdg : Delegate;

    #endregion

    #region Dashboard

    TurnoverRow Row(Person p, int period) => Turnovers.FirstOrDefault(t => t.UserId == p.UserId && t.Period == period);

    /// <summary>The people whose figures make up a role's figures for p.</summary>
    IEnumerable<Person> Scope(Person p, int role)
    {
        var same = People.Values.Where(u => u.Country == p.Country);
        return role switch
        {
            Delegate => new[] { p },
            Cdg => same.Where(u => u.CdgId == p.Num && u.Type < Company),
            Rs => same.Where(u => u.RsId == p.Num && u.Type < Company),
            _ => same.Where(u => u.CompanyId == p.CompanyId && u.Type < Company)
        };
    }

    static double TurnoverTarget(ChallengeTemplate c) => c.Targets.Where(t => t.Type == 1).Select(t => t.Value).FirstOrDefault();

    double Rate(int role) => Settings.EarningRates.TryGetValue(role.ToString(), out var r) ? r : 0;

    public object Dashboard(Person p, int period)
    {
        var roles = p.Type >= Company ? new[] { Company } : new[] { Delegate, Cdg, Rs }.Where(r => r <= p.Type).ToArray();
        var year = period / 100;
        var data = new List<object>();
        foreach (var role in roles)
        {
            var people = Scope(p, role).ToList();
            var rows = people.Select(u => Row(u, period)).Where(r => r != null).ToList();
            var turnover = Math.Round(rows.Sum(r => r.Turnover), 2);
            var forecast = Math.Round(rows.Sum(r => r.Forecast), 2);
            var demos = rows.Sum(r => r.Demos);
            var average = demos > 0 ? Math.Round(turnover / demos, 2) : 0;
            var rate = Rate(role);
            var yearRows = people.SelectMany(u => Turnovers.Where(t => t.UserId == u.UserId && t.Period / 100 == year && t.Period <= period)).ToList();
            var ownYear = Turnovers.Where(t => t.UserId == p.UserId && t.Period / 100 == year && t.Period <= period).ToList();
            var next = Challenges.Where(c => c.Scope == "month" && c.DelegateType == role && TurnoverTarget(c) > turnover + forecast)
                .OrderBy(TurnoverTarget).FirstOrDefault();
            var turnoverCumulated = Math.Round(yearRows.Sum(r => r.Turnover), 2);
            data.Add(new
            {
                delegateType = role,
                isPast = period < CurrentPeriod,
                turnover,
                forecast,
                earnings = Math.Round(turnover * rate, 2),
                turnoverChallenge = turnover,
                forecastChallenge = forecast,
                demoTurnoverAverage = average,
                isNextChallengeMotivationVisible = period >= CurrentPeriod && next != null,
                nextChallengeId = (short)(next?.ChallengeId ?? 0),
                earningsWithForecast = Math.Round((turnover + forecast) * rate, 2),
                earningsOnNextChallenge = next == null ? 0 : Math.Round(TurnoverTarget(next) * rate + next.Earnings.Sum(e => e.Value), 2),
                demosNeededForNextChallenge = next == null ? 0 : (int)Math.Ceiling((TurnoverTarget(next) - turnover - forecast) / (average > 0 ? average : 750)),
                turnoverCumulated,
                earningsCumulated = Math.Round(turnoverCumulated * rate, 2),
                vipCumulated = Math.Round(yearRows.Sum(r => r.Vip), 2),
                turnoverCumulatedAsDelegate = Math.Round(ownYear.Sum(r => r.Turnover), 2),
                sunPoints = ownYear.Count(r => r.Turnover >= Settings.SunPointsThreshold),
                samplePoints = ownYear.Sum(r => r.Demos),
                drageePoints = (int)Math.Floor(ownYear.Sum(r => r.Vip) / 100),
                starPoints = (int)Math.Floor(ownYear.Sum(r => r.Turnover) / 1000),
                godDaughterCount = People.Values.Count(u => u.Country == p.Country && u.GodmotherId == p.Num),
                delegatesCount = People.Values.Count(u => u.Country == p.Country && u.CdgId == p.Num && u.Num != p.Num && u.IsActive)
            });
        }
        return new { period, data };
    }

    /// <summary>yyyyMM gives the month's challenges, yyyy the year's.</summary>
    public List<object> ChallengeInfos(int period)
    {
        var monthly = period > 3000;
        var start = monthly ? new DateTime(period / 100, period % 100, 1) : new DateTime(period, 1, 1);
        var end = monthly ? start.AddMonths(1) : start.AddYears(1);
        return Challenges.Where(c => c.Scope == (monthly ? "month" : "year"))
            .OrderBy(c => c.DelegateType).ThenBy(c => c.Index)
            .Select(c => (object)new
            {
                challengeId = c.ChallengeId,
                index = c.Index,
                period = period.ToString(CultureInfo.InvariantCulture),
                startDate = start,
                endDate = end,
                targetDelegateType = c.DelegateType,
                challengeType = c.ChallengeType,
                name = c.Name,
                description = c.Description,
                targets = c.Targets.Select(t => new { type = t.Type, value = t.Value }),
                earnings = c.Earnings.Select(e => new { type = e.Type, value = e.Value, description = e.Description })
            }).ToList();
    }

    /// <summary>A vic's turnover is the user's monthly turnover prorated over the days it covers.</summary>
    public object VicsOf(Person p)
    {
        var today = Now.Date;
        var list = new List<object>();
        foreach (var v in Vics.Where(v => v.UserId == p.UserId).OrderBy(v => v.VicNumber))
        {
            var start = today.AddDays(v.StartDayOffset);
            var end = start.AddDays(v.DurationDays);
            double done = 0;
            for (var day = start; day < end && day <= today; day = day.AddDays(1))
            {
                var row = Row(p, day.Year * 100 + day.Month);
                if (row != null) done += row.Turnover / DateTime.DaysInMonth(day.Year, day.Month);
            }
            done = Math.Round(done, 2);
            var ongoing = end > today;
            var forecast = ongoing ? Math.Round((Row(p, CurrentPeriod)?.Forecast ?? 0) * (end - today).TotalDays / 30, 2) : 0;
            var status = done >= v.Target ? VicSucceed : ongoing ? VicOngoing : VicFailed;
            var confirmed = Demos.Count(d => d.UserId == p.UserId && d.StatusId == Affected && d.DemoDate >= start && d.DemoDate < end);
            var rows = Turnovers.Where(t => t.UserId == p.UserId && t.Demos > 0).ToList();
            list.Add(new
            {
                vicNumber = v.VicNumber,
                date = start,
                startDate = start,
                endDate = end,
                completionDate = status == VicSucceed ? (DateTime?)(ongoing ? today : end.AddDays(-1)) : null,
                turnover = done,
                target = v.Target,
                forecast,
                status,
                demoTurnoverAverage = rows.Count > 0 ? Math.Round(rows.Sum(r => r.Turnover) / rows.Sum(r => r.Demos), 2) : 0,
                confirmedDemos = confirmed
            });
        }
        return new { data = list };
    }

    #endregion

    #region Demos

    public object DelegateDto(Person p) => p == null ? null : new
    {
        id = p.Num, gender = p.Gender, firstName = p.FirstName, lastName = p.LastName, street = p.Street,
        streetComplement = p.StreetComplement, zipCode = p.ZipCode, city = p.City, countryCode = p.CountryCode,
        languageCode = p.LanguageCode ?? p.Language, phone = p.Phone, cellular = p.Cellular, email = p.Email,
        comments = p.Comments, tags = p.Tags ?? Array.Empty<string>(),
        type = p.Type, isActive = p.IsActive, isBlocked = p.IsBlocked
    };

    public static object ContactDto(Contact c) => c == null ? null : new
    {
        id = c.Id, gender = c.Gender, firstName = c.FirstName, lastName = c.LastName, street = c.Street,
        streetComplement = c.StreetComplement, zipCode = c.ZipCode, city = c.City, countryCode = c.CountryCode,
        languageCode = c.LanguageCode, phone = c.Phone, cellular = c.Cellular, email = c.Email,
        comments = c.Comments, tags = c.Tags ?? Array.Empty<string>(), typeId = c.TypeId, birthday = c.Birthday
    };

    public object DemoDto(Demo d) => new
    {
        id = d.Id, demoDate = d.DemoDate, statusId = d.StatusId, kit = d.Kit, shop = d.Shop, isTemporary = d.IsTemporary,
        orderId = d.OrderId, orderStatusId = d.OrderStatusId, prospectName = d.ProspectName,
        @delegate = DelegateDto(Find(d.UserId)),
        mainContact = ContactDto(Contacts.FirstOrDefault(c => c.Id == d.ContactId))
    };

    public object LocationDto(Demo d) => d == null ? null : new { id = d.Id, demoDate = d.DemoDate, @delegate = DelegateDto(Find(d.UserId)) };

    bool Matches(Demo d, string query)
    {
        if (string.IsNullOrWhiteSpace(query)) return true;
        var c = Contacts.FirstOrDefault(x => x.Id == d.ContactId);
        var p = Find(d.UserId);
        return new[] { c?.FirstName, c?.LastName, c?.City, d.Shop, d.ProspectName, d.Kit, p?.FirstName, p?.LastName }
            .Any(s => s != null && s.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public static object Page<T>(IEnumerable<T> items, int pageIndex, int pageSize, Func<T, object> map)
    {
        if (pageSize <= 0) pageSize = 50;
        if (pageIndex < 0) pageIndex = 0;
        var all = items.ToList();
        var results = all.Skip(pageIndex * pageSize).Take(pageSize).Select(map).ToList();
        return new { results, hasMore = all.Count > (pageIndex + 1) * pageSize };
    }

    /// <summary>The delegate's own demos, newest first.</summary>
    public object DemosOf(Person p, short? statusId, string query, int pageIndex, int pageSize)
        => Page(Demos.Where(d => d.UserId == p.UserId && (statusId == null || d.StatusId == statusId) && Matches(d, query))
            .OrderByDescending(d => d.DemoDate), pageIndex, pageSize, DemoDto);

    /// <summary>Demos of the people under p (a Cdg's team, an Rs's sector), soonest first.</summary>
    public object AffectationsOf(Person p, short delegateType, short? statusId, string query, int pageIndex, int pageSize)
    {
        var role = Math.Min((int)delegateType, p.Type);
        var people = (role >= Rs ? People.Values.Where(u => u.Country == p.Country && u.RsId == p.Num)
                    : role >= Cdg ? People.Values.Where(u => u.Country == p.Country && u.CdgId == p.Num)
                    : new[] { p }).Select(u => u.UserId).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return Page(Demos.Where(d => people.Contains(d.UserId) && (statusId == null || d.StatusId == statusId) && Matches(d, query))
            .OrderBy(d => d.DemoDate), pageIndex, pageSize, DemoDto);
    }

    public Demo DemoById(int id) => Demos.FirstOrDefault(d => d.Id == id) ?? throw new ApiError(404, "Unknown demo");

    /// <summary>The demo that has the same kit just before (or after) this one: where the kit comes from (goes to).</summary>
    public Demo KitNeighbour(Demo d, bool previous)
    {
        if (string.IsNullOrEmpty(d.Kit)) return null;
        var same = Demos.Where(x => x.Id != d.Id && x.StatusId == Affected && x.Kit == d.Kit);
        return previous ? same.Where(x => x.DemoDate < d.DemoDate).OrderBy(x => x.DemoDate).LastOrDefault()
                        : same.Where(x => x.DemoDate > d.DemoDate).OrderBy(x => x.DemoDate).FirstOrDefault();
    }

    /// <summary>Kits of the demo's sector, each with its affectation before, on and after the demo's day.</summary>
    public object AffectationsForDemo(Demo d)
    {
        var owner = Find(d.UserId);
        var day = d.DemoDate.Date;
        var kits = KitsOfSector(owner);
        var list = kits.Select(k =>
        {
            var used = Demos.Where(x => x.StatusId == Affected && x.Kit == k.Code).OrderBy(x => x.DemoDate).ToList();
            return new
            {
                kit = k.Code,
                previousAffectation = LocationDto(used.LastOrDefault(x => x.DemoDate.Date < day)),
                currentAffectation = LocationDto(used.FirstOrDefault(x => x.DemoDate.Date == day)),
                nextAffectation = LocationDto(used.FirstOrDefault(x => x.DemoDate.Date > day))
            };
        }).ToList();
        return new { kits = list };
    }

    List<Kit> KitsOfSector(Person owner)
    {
        var cdgs = People.Values.Where(u => u.Country == owner.Country && u.RsId == owner.RsId).Select(u => u.Num).ToHashSet();
        cdgs.Add(owner.CdgId);
        return Kits.Where(k => cdgs.Contains(k.CdgId)).OrderBy(k => k.Code).ToList();
    }

    public object UpdateDemoStatus(Demo d, short statusId, string kit)
    {
        switch (statusId)
        {
            case Affected:
                var owner = Find(d.UserId);
                if (string.IsNullOrWhiteSpace(kit) || KitsOfSector(owner).All(k => k.Code != kit))
                    throw new ApiError(400, "Unknown kit");
                if (d.StatusId == Refused)
                    throw new ApiError(409, "The demo is refused");
                if (Demos.Any(x => x.Id != d.Id && x.StatusId == Affected && x.Kit == kit && x.DemoDate.Date == d.DemoDate.Date))
                    throw new ApiError(409, "The kit is already affected that day");
                d.StatusId = Affected;
                d.Kit = kit;
                break;
            case ToBeAffected:
            case Refused:
                d.StatusId = statusId;
                d.Kit = null;
                break;
            default:
                throw new ApiError(400, "Unknown status");
        }
        return DemoDto(d);
    }

    /// <summary>
    /// Kits of a team leader's team for a month: per day, kits taken in the morning (before 11),
    /// afternoon (before 17:30) and evening, by affected demos plus demos of the team waiting for one.
    /// </summary>
    public object KitsAvailabilities(int cdgId, string country, int period)
    {
        var kits = Kits.Where(k => k.CdgId == cdgId).Select(k => k.Code).ToHashSet();
        var team = People.Values.Where(u => u.Country == country && u.CdgId == cdgId).Select(u => u.UserId).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var start = new DateTime(period / 100, period % 100, 1);
        var end = start.AddMonths(1);
        var demos = Demos.Where(d => d.DemoDate >= start && d.DemoDate < end
            && ((d.StatusId == Affected && kits.Contains(d.Kit ?? "")) || (d.StatusId == ToBeAffected && team.Contains(d.UserId))));
        var data = demos.GroupBy(d => d.DemoDate.Date).OrderBy(g => g.Key).Select(g => new
        {
            date = g.Key,
            kitsCount = (short)kits.Count,
            type1Count = (short)g.Count(d => d.DemoDate.TimeOfDay < TimeSpan.FromHours(11)),
            type2Count = (short)g.Count(d => d.DemoDate.TimeOfDay >= TimeSpan.FromHours(11) && d.DemoDate.TimeOfDay < new TimeSpan(17, 30, 0)),
            type3Count = (short)g.Count(d => d.DemoDate.TimeOfDay >= new TimeSpan(17, 30, 0))
        }).ToList();
        return new { kitsCount = (short)kits.Count, warningRatio = (double?)Settings.WarningRatio, data };
    }

    #endregion

    #region Contacts and articles

    public object ContactsOf(Person p, short? typeId, string query, int pageIndex, int pageSize)
    {
        var q = query?.Trim();
        var list = Contacts.Where(c => c.OwnerUserId.Equals(p.UserId, StringComparison.OrdinalIgnoreCase)
                && (typeId == null || c.TypeId == typeId)
                && (string.IsNullOrEmpty(q) || new[] { c.FirstName, c.LastName, c.City, c.Email, c.ZipCode }
                    .Any(s => s != null && s.Contains(q, StringComparison.OrdinalIgnoreCase))))
            .OrderBy(c => string.IsNullOrEmpty(c.LastName) ? "~" : c.LastName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(c => c.FirstName, StringComparer.OrdinalIgnoreCase);
        return Page(list, pageIndex, pageSize, c => ContactDto(c));
    }

    /// <summary>Category 0 is everything, 100 the new articles; a type filters on the article type.</summary>
    public object ArticlesOf(short? categoryId, short? type, string query, int pageIndex, int pageSize)
    {
        var q = query?.Trim();
        var today = Now.Date;
        var list = Articles.Where(a => (categoryId == null || categoryId == 0 || (categoryId == 100 ? a.IsNew : a.CategoryId == categoryId))
                && (type == null || a.TypeId == type)
                && (string.IsNullOrEmpty(q) || a.Label.Contains(q, StringComparison.OrdinalIgnoreCase)
                    || a.GroupCode.Contains(q, StringComparison.OrdinalIgnoreCase)
                    || a.Details.Any(d => d.Code.Contains(q, StringComparison.OrdinalIgnoreCase))))
            .OrderBy(a => a.Label, StringComparer.OrdinalIgnoreCase).ThenBy(a => a.GroupCode);
        return Page(list, pageIndex, pageSize, a => new
        {
            groupCode = a.GroupCode, label = a.Label, price = a.Price, pictureRef = a.PictureRef,
            isTemporary = a.IsTemporary, isEngravable = a.IsEngravable,
            details = a.Details.Select(d => new
            {
                code = d.Code, label = d.Label, price = d.Price, stock = d.Stock, catalogPage = d.CatalogPage,
                isLSC = d.IsLSC, isInCatalog = d.IsInCatalog, isInCollection = d.IsInCollection, isSales = d.IsSales,
                eta = today.AddDays(d.EtaDayOffset)
            })
        });
    }

    #endregion

    #region News

    /// <summary>Whether reader is among the people a post's target reaches (author always is).</summary>
    public bool Reaches(Post post, Person reader)
    {
        var a = Find(post.AuthorUserId);
        if (a == null) return false;
        if (a.UserId == reader.UserId) return true;
        if (a.Country != reader.Country) return false;
        // Managers always see their own people's posts.
        if (a.CdgId == reader.Num || a.RsId == reader.Num || reader.Type >= Company) return true;
        return post.TargetId switch
        {
            10 => reader.CdgId == a.CdgId,
            20 or 32 => reader.CdgId == a.Num,
            30 => reader.RsId == a.Num,
            31 => reader.RsId == a.Num && reader.Type >= Cdg,
            40 => true,
            41 => reader.Type >= Rs,
            42 => reader.Type >= Cdg,
            _ => false
        };
    }

    public object PostDto(Post p, Person reader, bool justSent = false)
    {
        var a = Find(p.AuthorUserId);
        return new
        {
            id = p.Id, publishDate = p.PublishDate, lastUpdateDate = p.LastUpdateDate, content = p.Content,
            typeId = p.TypeId, targetId = p.TargetId, isPushEnabled = p.IsPushEnabled,
            medias = p.Medias.Select(MediaDto),
            canEdit = p.AuthorUserId == reader.UserId,
            canDelete = p.AuthorUserId == reader.UserId || reader.Type >= Company,
            authorId = a?.Num ?? 0, authorName = a?.FullName, profilePicture = a?.ProfileImage,
            challengeId = p.ChallengeId, challengeUserProfilePicture = p.ChallengeId != 0 ? a?.ProfileImage : null,
            likes = p.Likes.Count, isPersonalLike = p.Likes.Contains(reader.UserId),
            isPushSent = p.PushCount > 0, isPushJustSent = justSent, pushCount = p.PushCount,
            comments = p.Comments.OrderBy(c => c.PublishDate).Select(c => CommentDto(c, reader))
        };
    }

    static object MediaDto(Media m) => new { id = m.Id, typeId = m.TypeId, filename = m.Filename, isDeleted = false, isNew = false };

    public object CommentDto(Comment c, Person reader)
    {
        var a = Find(c.AuthorUserId);
        return new
        {
            id = c.Id, content = c.Content, medias = c.Medias.Select(MediaDto), publishDate = c.PublishDate,
            lastUpdateDate = c.LastUpdateDate, canEdit = c.AuthorUserId == reader.UserId,
            canDelete = c.AuthorUserId == reader.UserId || reader.Type >= Company,
            authorId = a?.Num ?? 0, authorName = a?.FullName, profilePicture = a?.ProfileImage,
            likes = c.Likes.Count, isPersonalLike = c.Likes.Contains(reader.UserId)
        };
    }

    /// <summary>Newest first by last update; from pages on to the posts updated before it.</summary>
    public object PostsFor(Person reader, int categoryId, string query, DateTime? from)
    {
        var q = query?.Trim();
        var list = Posts.Where(p => Reaches(p, reader)
                && (categoryId == 0 || p.TypeId == categoryId)
                && (from == null || p.LastUpdateDate < from)
                && (string.IsNullOrEmpty(q) || p.Content.Contains(q, StringComparison.OrdinalIgnoreCase)
                    || (Find(p.AuthorUserId)?.FullName.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false)))
            .OrderByDescending(p => p.LastUpdateDate).ToList();
        var size = Settings.PostsPageSize > 0 ? Settings.PostsPageSize : 10;
        return new { results = list.Take(size).Select(p => PostDto(p, reader)).ToList(), hasMore = list.Count > size };
    }

    public Post PostById(int id) => Posts.FirstOrDefault(p => p.Id == id) ?? throw new ApiError(404, "Unknown post");

    void ApplyMedias(List<Media> medias, List<MediaIn> changes)
    {
        foreach (var m in changes ?? new List<MediaIn>())
        {
            if (m.IsDeleted)
            {
                medias.RemoveAll(x => x.Id == m.Id && m.Id != 0);
            }
            else if (m.IsNew || m.Id == 0)
            {
                var name = Path.GetFileName(m.Filename ?? "");
                if (!Blobs.ContainsKey(name)) throw new ApiError(400, $"Photo {name} was not uploaded");
                medias.Add(new Media { Id = ++_nextMediaId, TypeId = m.TypeId, Filename = m.Filename });
            }
        }
    }

    /// <summary>Push goes to everybody the target reaches but the author; only non-delegates can push.</summary>
    bool Push(Post p, Person author, bool wanted)
    {
        if (!wanted || author.Type <= Delegate) return false;
        p.PushCount = People.Values.Count(u => u.UserId != author.UserId && u.IsActive && Reaches(p, u));
        return true;
    }

    public object CreatePost(Person author, PostIn dto)
    {
        if (string.IsNullOrWhiteSpace(dto.Content) && (dto.Medias == null || dto.Medias.All(m => m.IsDeleted)))
            throw new ApiError(400, "Empty post");
        var now = Now;
        var p = new Post
        {
            Id = ++_nextPostId, AuthorUserId = author.UserId, PublishDate = now, LastUpdateDate = now,
            Content = dto.Content ?? "", TypeId = dto.TypeId, TargetId = dto.TargetId, IsPushEnabled = dto.IsPushEnabled
        };
        ApplyMedias(p.Medias, dto.Medias);
        var sent = Push(p, author, dto.IsPushEnabled);
        Posts.Add(p);
        return PostDto(p, author, sent);
    }

    public object UpdatePost(Person author, Post p, PostIn dto)
    {
        if (p.AuthorUserId != author.UserId) throw new ApiError(403, "Not the author");
        p.Content = dto.Content ?? "";
        p.TypeId = dto.TypeId;
        p.TargetId = dto.TargetId;
        ApplyMedias(p.Medias, dto.Medias);
        if (string.IsNullOrWhiteSpace(p.Content) && p.Medias.Count == 0) throw new ApiError(400, "Empty post");
        p.LastUpdateDate = Now;
        // A push goes out once, when first asked for.
        var sent = !p.IsPushEnabled && Push(p, author, dto.IsPushEnabled);
        p.IsPushEnabled = p.IsPushEnabled || dto.IsPushEnabled;
        return PostDto(p, author, sent);
    }

    public bool DeletePost(Person user, Post p)
    {
        if (p.AuthorUserId != user.UserId && user.Type < Company) throw new ApiError(403, "Not the author");
        return Posts.Remove(p);
    }

    public object ToggleLike(Person user, Post p)
    {
        if (!p.Likes.Remove(user.UserId)) p.Likes.Add(user.UserId);
        return PostDto(p, user);
    }

    public object AddComment(Person user, Post p, CommentIn dto)
    {
        if (string.IsNullOrWhiteSpace(dto.Content)) throw new ApiError(400, "Empty comment");
        var now = Now;
        var c = new Comment { Id = ++_nextCommentId, AuthorUserId = user.UserId, Content = dto.Content, PublishDate = now, LastUpdateDate = now };
        ApplyMedias(c.Medias, dto.Medias);
        p.Comments.Add(c);
        return CommentDto(c, user);
    }

    public object UpdateComment(Person user, Post p, int id, CommentIn dto)
    {
        var c = p.Comments.FirstOrDefault(x => x.Id == id) ?? throw new ApiError(404, "Unknown comment");
        if (c.AuthorUserId != user.UserId) throw new ApiError(403, "Not the author");
        if (string.IsNullOrWhiteSpace(dto.Content)) throw new ApiError(400, "Empty comment");
        c.Content = dto.Content;
        c.LastUpdateDate = Now;
        ApplyMedias(c.Medias, dto.Medias);
        return CommentDto(c, user);
    }

    public bool DeleteComment(Person user, Post p, int id)
    {
        var c = p.Comments.FirstOrDefault(x => x.Id == id) ?? throw new ApiError(404, "Unknown comment");
        if (c.AuthorUserId != user.UserId && p.AuthorUserId != user.UserId && user.Type < Company)
            throw new ApiError(403, "Not the author");
        return p.Comments.Remove(c);
    }

    #endregion
}
