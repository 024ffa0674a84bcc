/*
 * Models a spot where one chef can stand: it accepts a chef only while empty and, when
 * exclusiveCharacters is non-empty, only a listed one. Assigning adds a Spine skeleton playing a
 * random looping pose, optionally flipped, and optionally a disabled trigger box hooked to the
 * base scene's touch detector. A quick, short release on that box opens the album for the chef;
 * enableClicking and disableClicking toggle the box, and OnDestroy unhooks the handler.
 */
using System;

using UnityEngine;
using Spine.Unity;
using Wellador;

namespace ChefWars
{
  public class CharacterPosition : MonoBehaviour
  {
    public bool isPlacementPriority;
    public CharacterAnimation[] validAnimations;
    // Designates that only specific characters are allowed
    public string[] exclusiveCharacters;
    public bool isXFlipped;

    /// <summary>
    /// Null means free; CanAssignChef treats any non-null value as taken.
    /// </summary>
    private string _assignedChef;

    public string assignedChef {
      get { return _assignedChef; }
    }

    private BaseScene _baseScene;
    private bool _isColliderEnabled;

    public void AssignChef(string chefId, SkeletonDataAsset skeletonData, BaseScene baseScene, bool enableCollider = true)
    {
      // Without skeleton data nothing is stored, so the slot stays free.
      if (skeletonData == null)
      {
        return;
      }

      _assignedChef = chefId;
      _baseScene = baseScene;
      _isColliderEnabled = enableCollider;

      SkeletonAnimation.AddToGameObject(gameObject, skeletonData);
      // The upper bound is exclusive, so every entry can be picked; validAnimations needs at least
      // one entry.
      int randomAnimationIndex = UnityEngine.Random.Range(0, validAnimations.Length);
      CharacterAnimation selectedAnimation = validAnimations[randomAnimationIndex];

      SkeletonAnimation skeletonAnimation = GetComponent<SkeletonAnimation>();
      if (isXFlipped)
      {
        skeletonAnimation.skeleton.FlipX = true;
      }
      skeletonAnimation.loop = true;
      skeletonAnimation.AnimationName = selectedAnimation.ToString().ToLower();

      if (enableCollider) {
        BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
        boxCollider.center = new Vector3(0f, 1.5f, 0f);
        boxCollider.size = new Vector3(2.5f, 3f, 0f);
        boxCollider.enabled = false;
        boxCollider.isTrigger = true;

        ColliderTouchDetector colliderTouchDetector = _baseScene.GetComponent<ColliderTouchDetector>();
        colliderTouchDetector.onReleasedCollider += OnReleasedCollider;
      }
    }

    public bool CanAssignChef(string chefId)
    {
      // For example, with an empty list any chef fits a free slot; with the list {"a"}, chef "b"
      // gives index -1 and is refused.
      if (_assignedChef != null || (exclusiveCharacters.Length > 0 && Array.FindIndex(exclusiveCharacters, (x) => x == chefId) < 0))
      {
        return false;
      }

      return true;
    }

    public void enableClicking()
    {
      // If AssignChef made no collider, there is no box to toggle.
      if (!_isColliderEnabled) {
        return;
      }
      
      BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
      boxCollider.enabled = true;
    }

    public void disableClicking()
    {
      if (!_isColliderEnabled) {
        return;
      }
      
      BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
      boxCollider.enabled = false;
    }

    // Use this for initialization
    void Start()
    {
    }

    void OnReleasedCollider(Transform releasedTransform)
    {
      if (SceneManager.GetTopmostScene(true) != "BaseScene" || _baseScene.helpOverlayButton.isShown) {
        return;
      }

      float durationOfLastTouch = Game.GetComponent<InputManager>().durationOfLastTouch;
      float distanceOfLastTouch = Game.GetComponent<InputManager>().distanceOfLastTouch;
      Wellador.Debug.LogWarning("Distance: " + distanceOfLastTouch);

      // Only a tap counts: a release after 0.3 seconds, or after moving 6 units, is ignored.
      if (durationOfLastTouch >= 0.25 || distanceOfLastTouch > 5f)
      {
        return;
      }
      
      // Every slot with a collider receives each release, so the transform check keeps only the
      // slot that was touched.
      if (releasedTransform == this.transform && _assignedChef != null)
      {
        SceneSwitcher.SwitchToAlbumScene(_assignedChef);
      }
    }

    void OnDestroy()
    {
      if (_baseScene != null)
      {
        ColliderTouchDetector colliderTouchDetector = _baseScene.GetComponent<ColliderTouchDetector>();
        colliderTouchDetector.onReleasedCollider -= OnReleasedCollider;
      }
    }
  }
}
