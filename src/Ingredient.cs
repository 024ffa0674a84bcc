/*
 * Ingredient data whose comma-separated ingredientType string is split on first use of
 * ingredientTypes into a cached list of trimmed type names.
 */
using System;
using System.Collections.Generic;
using Wellador;

public class Ingredient  {

    public string id;
    public string name;
    public string ingredientType;
    public string description;

    private List<string> _ingredientTypes;
    public List<string> ingredientTypes
    {
        get
        {
            // Parsing happens once, so later changes to ingredientType are not picked up. For
            // example, "meat, spicy" yields "meat" and "spicy".
            if (_ingredientTypes == null)
            {
                _ingredientTypes = new List<string>();
                string[] splitData = ingredientType.Split(',');

                string trimmedTypes = string.Empty;
                foreach (string typeName in splitData)
                {
                    _ingredientTypes.Add(typeName.Trim());
                    trimmedTypes += typeName.Trim() + "; ";
                }

                // Logs the trimmed names joined by "; ", for example "meat; spicy; ".
                Debug.Log("Split trim for: " + id + ": " + trimmedTypes);

            }
            return _ingredientTypes;
        }
    }

}
