/*
 * Passes the game's InputManager to the library detector's Setup before the base Start runs.
 */
using UnityEngine;
using Wellador;

namespace ChefWars
{
  public class ColliderTouchDetector : Wellador.ColliderTouchDetector
  {
    private void Start()
    {
      Setup(Game.GetComponent<InputManager>());
      base.Start();
    }
  }
}
