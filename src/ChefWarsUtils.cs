/*
 * Declares ChefWarsUtils as an empty class with no members.
 */
using Wellador;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using RSG;
using TMPro;

public class ChefWarsUtils
{

}
