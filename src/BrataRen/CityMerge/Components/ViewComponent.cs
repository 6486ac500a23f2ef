/*
 * Ties an entity to its GameObject and moves, sorts and decorates that view. Moves tween with
 * LeanTween and then snap to the exact target. Party effects reshape the view hierarchy: a pooled
 * particle node is attached under the view, and for an active party the sprite node is re-parented
 * under a pooled animation object, which RemovePartyHouse undoes. The party methods assume the
 * view has a SpriteRenderer child.
 */
using System;
using Entitas;
using Entitas.CodeGenerator;
using Entitas.Unity.VisualDebugging;
using UnityEngine;
using System.Linq;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services;


namespace BrataRen.CityMerge.Components
{
    [Game]
    public class ViewComponent : IComponent
    {
        public GameObject view;
        public int entityId;

        /// <summary>
        /// Example: a move to (2,0,0) over the default 0.1 seconds sets the position to exactly
        /// (2,0,0) when it completes, and only then calls onComplete if one was given.
        /// </summary>
        public void LerpViewToPosition(Vector3 end, float duration = 0.1f, LeanTweenType easeType = 
                                        LeanTweenType.linear, Action onComplete = null)
        {
            LeanTween.move(view, end, duration)
                     .setEase(easeType)
                     .setOnComplete( ()=>
                     {
                         SetViewToPosition(end);
                         if( onComplete != null )
                            onComplete();
                     });
        }

        public void SetViewToPosition(Vector3 position)
        {
            view.transform.position = position;
        }

        public void SetViewLayerOrder(int sortOrder)
        {
            SetSpriteRendererSortLayer(sortOrder);
        }

        /// <summary>
        /// Only the first SpriteRenderer found on the view or its children is changed; a missing
        /// view or renderer is ignored.
        /// </summary>
        public void SetSpriteRendererSortLayer(int sortOrder)
        {
            if (view != null)
            {
                var spriteRenderer = view.GetComponentInChildren<SpriteRenderer>();
                if (spriteRenderer != null)
                    spriteRenderer.sortingOrder = sortOrder;
            }
        }


        /// <summary>
        /// The notes are always set up, bright for true and faint for false; the animation wrapper
        /// is added only for true, and RemovePartyHouse takes it off.
        /// </summary>
        public void SetPartyHouse(bool value)
        {
            SetPlayNode(value);
            if (value)
            {
                SetPartyAnimation(value);
            }
            
        }
        
        public void SetPartyAnimation(bool value)
        {
            // The sprite's current parent is where a party wrapper would sit, so an Animator on
            // that object whose name contains partyanim is reused before a new one is requested
            // from the pool.
            var originalNode = view.GetComponentInChildren<SpriteRenderer>().gameObject;
            
            Animator[] partyAnimators = originalNode.transform.parent.gameObject.GetComponents<Animator>();
            var currentPartyAnimation = partyAnimators
                                        .Where(component => component != null && 
                                               component.gameObject.name.ToLower().Contains("partyanim"))
                                        .Select(component => component.gameObject).FirstOrDefault();
            var newPartyAnimation = currentPartyAnimation ?? ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("PartyAnim");
            
            // For true the hierarchy becomes view, then wrapper, then sprite, all at the view's
            // position.
            if(value)
            {
                newPartyAnimation.transform.SetParent(view.gameObject.transform);
                newPartyAnimation.transform.position = view.transform.position;
                
                originalNode.transform.SetParent(newPartyAnimation.transform);
                originalNode.transform.position = view.transform.position;
                newPartyAnimation.SetActive(true);
                
            }
            else
            {
                // Runs only when an Animator exists under the view; if the sprite sits under the
                // wrapper, the sprite moves back under the view before the wrapper is destroyed.
                if (view.GetComponentInChildren<Animator>() != null)
                {
                    var tmpPartyAnimation = originalNode.transform.parent.gameObject.GetComponent<Animator>();
                    if (tmpPartyAnimation != null && tmpPartyAnimation.gameObject.name == newPartyAnimation.gameObject.name)
                    {
                        var grandParent = originalNode.transform.parent.gameObject;
                        originalNode.transform.SetParent(view.transform);
                        originalNode.transform.position = view.transform.position;
                        
                        grandParent.DestroyGameObject();
                    }
                    newPartyAnimation.gameObject.DestroyGameObject();
                }
            }
            
        }

        /// <summary>
        /// Reuses the first ParticleSystem under the view, a deactivated one too, or requests
        /// partyNotes from the pool, then parents it to the view at the view's position. The start
        /// alpha is 255 for true and 60 for false, so false dims the notes but does not hide them.
        /// </summary>
        public void SetPlayNode(bool value)
        {
            var playNode = view.GetComponentInChildren<ParticleSystem>(true) == null ? 
                            ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("partyNotes"): 
                            view.GetComponentInChildren<ParticleSystem>(true).gameObject;
            playNode.transform.SetParent(view.transform);
            playNode.transform.position = playNode.transform.parent.position;
            playNode.SetActive(true);
            ParticleSystem partyHouse = playNode.GetComponent<ParticleSystem>();
            byte startAlpha = (byte)(value ? 255 : 60);
            partyHouse.startColor = new Color32(0, 0, 0, startAlpha);
        }

        /// <summary>
        /// Does nothing when no Animator is under the view; otherwise it unwraps the sprite and
        /// deactivates the particle node instead of destroying it.
        /// </summary>
        public void RemovePartyHouse()
        {
            if (view.GetComponentInChildren<Animator>() != null) 
            {
                SetPartyAnimation(false);
                
                var playNode = view.GetComponentInChildren<ParticleSystem>();
                if (playNode != null)
                {
                    var node = playNode.gameObject;
                    node.SetActive(false);
                }
            }
        }
    }
}
