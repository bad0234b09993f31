/*
 * Output shapes: a pending request row with its address, dates and flags; search-limit counters
 * with alert thresholds; and a wrapper around a list of premise search results.
 */
using BELMEZA.TOS.Shared.Models.Input;

namespace BELMEZA.TOS.Shared.Models.Output;

public class PendingRequest
{
    public string urlDisplayText { get; set; } = default!;
    public string city { get; set; } = default!;
    public string postal { get; set; } = default!;
    public string effectiveDate { get; set; } = default!;
    public string pendingFlag { get; set; } = default!;
    public string accountId { get; set; } = default!;
    public string premiseId { get; set; } = default!;
    public string houseNumber { get; set; } = default!;
    public string streetPrefix { get; set; } = default!;
    public string streetName { get; set; } = default!;
    public string streetType { get; set; } = default!;
    public string unit { get; set; } = default!;
    /// <summary>
    /// A real DateTime, while effectiveDate stays text.
    /// </summary>
    public DateTime dwdBusinessDatePlusOne { get; set; }
    public bool isCancelRequestButtonActive { get; set; }
}

public class SearchLimit
{
    public bool isSendEmail { get; set; }
    public bool isAllowSearch { get; set; }
    public bool isRecordFound { get; set; }
    /// <summary>
    /// CurrentSearchCount and MaxSearchCount are plain ints; nothing here compares them or derives
    /// isAllowSearch from them.
    /// </summary>
    public int CurrentSearchCount { get; set; }
    public int MaxSearchCount { get; set; }
    public int Alert1Hour { get; set; }
    public int Alert1Count { get; set; }
    public int Alert2Hour { get; set; }
    public int Alert2Count { get; set; }
    public int Alert3Hour { get; set; }
    public int Alert3Count { get; set; }
}

public class PremiseAddress
{
    /// <summary>
    /// Starts empty, so a wrapper that was never filled enumerates as no matches.
    /// </summary>
    public List<SearchPremiseResult> SearchPremiseResults { get; set; } = new();
}
