/*
 * Holds a fixed, ordered catalog of voice entries, each built from an id, a display name and a
 * region tag, with one id marked as the default. Known checks a requested id against the Id of
 * each entry.
 */
namespace AlriLin.Speech;

internal static class Voices
{
    /// <summary>
    /// The first catalog entry reuses this constant, so Known(Default) stays true as long as that
    /// entry remains in the list.
    /// </summary>
    public const string Default = "af_bella";

    /// <summary>
    /// Entries are grouped by region and then by id prefix. Ids are not checked for uniqueness.
    /// </summary>
    public static readonly List<VoiceInfo> All =
    [
        // — American English: female —
        new VoiceInfo(Default,      "Bella",    "US"),
        new VoiceInfo("af_heart",   "Heart",    "US"),
        new VoiceInfo("af_nicole",  "Nicole",   "US"),
        new VoiceInfo("af_sarah",   "Sarah",    "US"),
        new VoiceInfo("af_sky",     "Sky",      "US"),
        new VoiceInfo("af_aoede",   "Aoede",    "US"),
        new VoiceInfo("af_kore",    "Kore",     "US"),
        new VoiceInfo("af_nova",    "Nova",     "US"),
        new VoiceInfo("af_river",   "River",    "US"),
        new VoiceInfo("af_alloy",   "Alloy",    "US"),
        new VoiceInfo("af_jessica", "Jessica",  "US"),
        // — American English: male —
        new VoiceInfo("am_michael", "Michael",  "US"),
        new VoiceInfo("am_adam",    "Adam",     "US"),
        new VoiceInfo("am_eric",    "Eric",     "US"),
        new VoiceInfo("am_liam",    "Liam",     "US"),
        new VoiceInfo("am_onyx",    "Onyx",     "US"),
        new VoiceInfo("am_puck",    "Puck",     "US"),
        new VoiceInfo("am_echo",    "Echo",     "US"),
        new VoiceInfo("am_fenrir",  "Fenrir",   "US"),
        // — British English: female —
        new VoiceInfo("bf_emma",     "Emma",     "UK"),
        new VoiceInfo("bf_isabella", "Isabella", "UK"),
        new VoiceInfo("bf_alice",    "Alice",    "UK"),
        new VoiceInfo("bf_lily",     "Lily",     "UK"),
        // — British English: male —
        new VoiceInfo("bm_daniel", "Daniel", "UK"),
        new VoiceInfo("bm_george", "George", "UK"),
        new VoiceInfo("bm_lewis",  "Lewis",  "UK"),
        new VoiceInfo("bm_fable",  "Fable",  "UK"),
    ];

    /// <summary>
    /// Scans the list in order and compares with exact, case-sensitive string equality: "af_bella"
    /// gives true, while "AF_BELLA" or "af_bella " gives false. Null also gives false, since every
    /// listed id is a non-null literal.
    /// </summary>
    public static bool Known(string id) => All.Exists(v => v.Id == id);
}
