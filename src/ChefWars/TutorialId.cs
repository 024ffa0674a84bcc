/*
 * Static getters return the string keys that identify each tutorial step.
 */
namespace ChefWars
{
  /// <summary>
  /// These are properties, not constants, so they cannot appear as switch case labels or attribute
  /// arguments. Values are compared as plain strings.
  /// </summary>
  public class TutorialId
  {
    public static string START { get { return "start"; } }
    public static string QUIZ_FIRST_TIME { get { return "quiz_firsttime"; } }
    public static string QUIZ_FIRST_TIME_END { get { return "quiz_firsttime_end"; } }
    public static string QUESTION_WRONG { get { return "question_wrong"; } }
    public static string QUESTION_WRONG_END { get { return "question_wrong_end"; } }
    public static string FAME2 { get { return "fame2"; } }
    public static string FAME3 { get { return "fame3"; } }
    public static string FAME3_END { get { return "fame3_end"; } }
    public static string FAME5 { get { return "fame5"; } }
    public static string FAME9 { get { return "fame9"; } }
    public static string TRAVEL_FIRST_TIME { get { return "travel_firsttime"; } }
    public static string INVENT_FIRST_TIME { get { return "invent_firsttime"; } }
    public static string ALBUM_FIRST_TIME { get { return "album_firsttime"; } }
    public static string STORE_FIRST_TIME { get { return "store_firsttime"; } }
    public static string STORE_NOTICE { get { return "store_notice"; } }
  }
}
