/*
 * Builds random names, team and track names, tips, insults and curse words from word lists in text
 * resources. LoadTextsAsync must finish, shown by IsReady, before the pickers are used; tips alone
 * are loaded lazily on first access. Each curse picker remembers recent picks in a ring buffer and
 * redraws to avoid repeating them. Insults and curse words pass through MaybeCensor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class RandomText
{
  /// <summary>
  /// Loaded on demand by Tip, not by LoadTextsAsync.
  /// </summary>
  static List<string> tips;
  static List<string> adjectives;
  static List<string> hipsterItemsSlippery;
  static List<string> hipsterItemsSolid;
  static List<string> appologies;
  static List<string> nouns;
  static List<string> eventSynonyms;
  static List<string> exampleNames;
  static List<string> exampleNamesF;
  static List<string> exampleSurnames;
  static List<string> baseShortInsults;
  static List<string> baseLightShortInsults;
  static List<string> baseShortInsultsPlural;
  static List<string> baseLightShortInsultsPlural;
  static List<string> curseWords;
  static List<string> curseLightWords;
  static List<string> curseAdjectives;
  static List<string> curseLightAdjectives;
  static List<string> curseAdverbs;
  static List<string> curseLightAdverbs;

  public static bool IsReady;

  public static string FullName(bool isMale)
  {
    var names = isMale ? exampleNames : exampleNamesF;
    // The int Range excludes the maximum, so every index is valid. An empty list would make the
    // indexing throw.
    var name = names[UnityEngine.Random.Range(0, names.Count)];
    var surname = exampleSurnames[UnityEngine.Random.Range(0, exampleSurnames.Count)];
    return name.Trim() + " " + surname.Trim();
  }

  public static string TeamName()
  {
    // Each branch draws a fresh value. The chances are 30% "...ers", 21% "Team ...", 14.7% plural
    // noun, and 34.3% plain adjective.
    if (UnityEngine.Random.value < 0.3f)
      return Capitalize(adjectives[UnityEngine.Random.Range(0, adjectives.Count)] + "ers");
    else if (UnityEngine.Random.value < 0.3f)
      return "Team " + Capitalize(nouns[UnityEngine.Random.Range(0, nouns.Count)]);
    else if (UnityEngine.Random.value < 0.3f)
      return Capitalize(nouns[UnityEngine.Random.Range(0, nouns.Count)] + "s");
    return Capitalize(adjectives[UnityEngine.Random.Range(0, adjectives.Count)]);
  }

  public static string TrackName()
  {
    var adj = adjectives[UnityEngine.Random.Range(0, adjectives.Count)];
    var noun = nouns[UnityEngine.Random.Range(0, nouns.Count)];

    // One draw against cumulative thresholds: 3% adjective, 2% noun, 3% two adjectives plus a
    // noun, and 92% adjective plus noun.
    float rnd = UnityEngine.Random.value;
    if (rnd <= 0.03f)
      return Capitalize(adj);
    if (rnd <= 0.05f)
      return Capitalize(noun);
    if (rnd <= 0.08f)
    {
      var adj2 = adjectives[UnityEngine.Random.Range(0, adjectives.Count)];
      return Capitalize(adj) + " " + Capitalize(adj2) + " " + Capitalize(noun);
    }
    return Capitalize(adj) + " " + Capitalize(noun);
  }

  public static string RandomShortInsult(bool singular, float curseProbability, float curseHarshness)
  {
    // curseHarshness is the chance of using the harsh lists. singular picks between the singular
    // and plural lists.
    if (UnityEngine.Random.value < curseHarshness)
      return MaybeCensor(RandomFrom(Plural(baseShortInsults, baseShortInsultsPlural, singular)));
    else
      return MaybeCensor(RandomFrom(Plural(baseLightShortInsults, baseLightShortInsultsPlural, singular)));
  }

  /// <summary>
  /// With swearWord the harsh list is picked with distributionMagnifier as its chance; otherwise
  /// the light list is used.
  /// </summary>
  public static string RandomShortInsult(bool swearWord = false, float distributionMagnifier = 1f)
  {
    // Always asks for the singular lists.
    return RandomShortInsult(true, 1f, swearWord ? distributionMagnifier : 0f);
  }

  /// <summary>
  /// Recent picks are kept in these buffers so the pickers below can reject repeats.
  /// </summary>
  static RingBuffer<string> lastCurseWord = new RingBuffer<string>(5, null);
  static RingBuffer<string> lastCurseAdjective = new RingBuffer<string>(5, null);
  static RingBuffer<string> lastCurseAdverb = new RingBuffer<string>(5, null);

  public static string RandomCurseWord()
  {
    var word = RandomFrom(curseWords);
    // Redraws until a word not held in lastCurseWord comes up.
    while (lastCurseWord.Contains(word))
      word = RandomFrom(curseWords);
    
    lastCurseWord.Add(word);
    
    return MaybeCensor(word);
  }

  static string MaybeCensor(string w)
  {
    // Censors only when the setting equals 1; any other value returns the word unchanged.
    if (ConfigurationState.EnableCensorship == 1)
      return TextUtils.Censor(w);
    return w;
  }

  public static string RandomCurseAdjective()
  {
    var word = RandomFrom(curseAdjectives);
    while (lastCurseAdjective.Contains(word))
      word = RandomFrom(curseAdjectives);

    lastCurseAdjective.Add(word);
    
    return MaybeCensor(word);
  }

  public static string HipsterItemSlippery => RandomFrom(hipsterItemsSlippery);
  public static string HipsterItemSolid => RandomFrom(hipsterItemsSolid);

  public static string RandomCurseAdverb()
  {
    var res = RandomFrom(curseAdverbs);

    // Makes at most 10 redraws. A word that is still a repeat is returned but not added again, so
    // the buffer holds no duplicates.
    int tries = 10;
    while (lastCurseAdverb.Contains(res) && tries-- > 0)
      res = RandomFrom(curseAdverbs);
    if (!lastCurseAdverb.Contains(res))
      lastCurseAdverb.Add(res);
    return MaybeCensor(res);
  }

  /// <summary>
  /// cond true selects the singular list.
  /// </summary>
  static List<string> Plural(List<string> singular, List<string> plural, bool cond) => (cond) ? singular : plural;

  static string RandomFrom(List<string> arr)
  {
    return arr[UnityEngine.Random.Range(0, arr.Count)];
  }

  public static string Appology => RandomFrom(appologies);

  public static string Tip
  {
    get
    {
      // Loaded and split into lines on first access, then cached for later calls.
      if (tips == null) tips = new List<string>(ResourceUtils.LoadText("Text/tips").SplitIntoLines());
      return RandomFrom(tips);
    }
  }

  public static string Capitalize(string input) {
      // Null or empty input gives an empty string. Otherwise only the first character is
      // uppercased, so "red fox" becomes "Red fox".
      if (string.IsNullOrEmpty(input))
          return string.Empty;
      return char.ToUpper(input[0]) + input.Substring(1);
  }



    public static IEnumerator LoadTextsAsync()
    {
        // Every list is replaced with an empty one before loading, so callers during the load see
        // empty lists while IsReady is false.
        IsReady = false;
        adjectives = new List<string>();
        hipsterItemsSlippery = new List<string>();
        hipsterItemsSolid = new List<string>();
        nouns = new List<string>();
        appologies = new List<string>();
        eventSynonyms = new List<string>();

        exampleNames = new List<string>();
        exampleNamesF = new List<string>();
        exampleSurnames = new List<string>();

        baseShortInsults = new List<string>();
        baseLightShortInsults = new List<string>();
        baseShortInsultsPlural = new List<string>();
        baseLightShortInsultsPlural = new List<string>();

        curseWords = new List<string>();
        curseLightWords = new List<string>();

        curseAdjectives = new List<string>();
        curseLightAdjectives = new List<string>();
        curseAdverbs = new List<string>();
        curseLightAdverbs = new List<string>();

        // Each yield waits for one file, so the lists fill one after another in this order.
        yield return ResourceUtils.LoadTextLinesAsync("Text/adjectives", adjectives);
        yield return ResourceUtils.LoadTextLinesAsync("Text/hipster_items_slippery", hipsterItemsSlippery);
        yield return ResourceUtils.LoadTextLinesAsync("Text/hipster_items_solid", hipsterItemsSolid);
        yield return ResourceUtils.LoadTextLinesAsync("Text/nouns", nouns);
        yield return ResourceUtils.LoadTextLinesAsync("Text/appologies", appologies);
        yield return ResourceUtils.LoadTextLinesAsync("Text/event_synonyms", eventSynonyms);

        yield return ResourceUtils.LoadTextLinesAsync("Text/names", exampleNames);
        yield return ResourceUtils.LoadTextLinesAsync("Text/names_f", exampleNamesF);
        yield return ResourceUtils.LoadTextLinesAsync("Text/surnames", exampleSurnames);

        yield return ResourceUtils.LoadTextLinesAsync("Text/insults/base_short", baseShortInsults);
        yield return ResourceUtils.LoadTextLinesAsync("Text/insults/light", baseLightShortInsults);
        yield return ResourceUtils.LoadTextLinesAsync("Text/insults/base_short_plural", baseShortInsultsPlural);
        yield return ResourceUtils.LoadTextLinesAsync("Text/insults/light_plural", baseLightShortInsultsPlural);
        
        yield return ResourceUtils.LoadTextLinesAsync("Text/insults/curse_words", curseWords);
        yield return ResourceUtils.LoadTextLinesAsync("Text/insults/light_curse_words", curseLightWords);

        yield return ResourceUtils.LoadTextLinesAsync("Text/insults/curse_adjectives", curseAdjectives);
        yield return ResourceUtils.LoadTextLinesAsync("Text/insults/light_curse_adjectives", curseLightAdjectives);

        yield return ResourceUtils.LoadTextLinesAsync("Text/insults/curse_adverbs", curseAdverbs);
        yield return ResourceUtils.LoadTextLinesAsync("Text/insults/light_curse_adverbs", curseLightAdverbs);

        IsReady = true;
    }
}
