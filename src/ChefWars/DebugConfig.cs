/*
 * Provides debug controls that log this component's public fields, flip a named bool field, show
 * or clear the player's saved login dates, and step dayOffset before logging Game.GetCurrentDate.
 */
using System.Reflection;
using UnityEngine;

namespace ChefWars
{
  public class DebugConfig : MonoBehaviour
  {
    public bool speedUpTime;
    public int dayOffset;

    public void LogAllValues()
    {
      // GetFields with no flags returns public fields only, so private fields are not logged.
      FieldInfo[] fieldInfos = typeof(DebugConfig).GetFields();
      foreach(FieldInfo fieldInfo in fieldInfos)
      {
        object fieldValue = fieldInfo.GetValue(this);

        DebugOverlay.Log(fieldInfo.Name + ": " + fieldValue);
      }
    }

    public void Toggle(string fieldName)
    {
      FieldInfo fieldInfo = typeof(DebugConfig).GetField(fieldName);
      // fieldName must name a public bool field; any other name fails here when it is read or
      // cast.
      bool toggledValue = !(bool)fieldInfo.GetValue(this);

      fieldInfo.SetValue(this, toggledValue);

      DebugOverlay.Log(fieldName + " changed: " + toggledValue);
    }

    public void DisplayLastLoginDate()
    {
      Player player = Game.GetComponent<Player>();

      if (player.loginDateStrings.Count <= 0)
      {
        DebugOverlay.Log("No last login date");

        return;
      }

      // The list's final entry is reported as the last login.
      DebugOverlay.Log("Last login date: " + player.loginDateStrings[player.loginDateStrings.Count - 1]);
    }

    public void ClearLoginDates()
    {
      Player player = Game.GetComponent<Player>();
      // The list is replaced and then saved so the clearing persists.
      player.loginDateStrings = new System.Collections.Generic.List<string>();
      Player.Save(player);

      DebugOverlay.Log("Login dates cleared");
    }

    public void DisplayCurrentDate()
    {
      DebugOverlay.Log("Current date: " + Game.GetCurrentDate());
    }

    public void IncreaseDayOffset()
    {
      dayOffset++;
      DisplayCurrentDate();
    }

    public void DecreaseDayOffset()
    {
      dayOffset--;
      DisplayCurrentDate();
    }
  }
}
