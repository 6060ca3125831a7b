/*
 * Renders one character model and its weapon into a texture for UI. A camera draws the holder's
 * contents into a RenderTexture that is created on first use and exposed as OutputTexture.
 * ShowCharacter clears the previous models, then loads the model, animator and weapon in turn
 * through the graphic loader. A request counter lets a newer call abandon an older one that is
 * still waiting. OnDestroy frees the texture.
 */
using System;
using System.Linq;
using CombatSystem.Core;
using CombatSystem.GamePlay;
using UnityEngine;

namespace ArenaMode.SolePvpGameplay
{
    public class Character3DRenderer : MonoBehaviour
    {
        [SerializeField] private Transform characterHolder;

        [SerializeField] private Camera renderCamera;

        /// <summary>
        /// Fixed 500 by 500 output size.
        /// </summary>
        private Vector2Int renderTextureSize = new Vector2Int(500, 500);

        public RenderTexture OutputTexture { get; protected set; }

        private GameObject currentCharacter;

        private GameObject currentWeapon;

        /// <summary>
        /// Incremented by each ShowCharacter call; each await compares against it, so only the
        /// latest call instantiates anything.
        /// </summary>
        private int showRequest;

        /// <summary>
        /// Destroys the texture created in ShowCharacter; no scene object owns it.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(OutputTexture);
        }
        
        public async void ShowCharacter(string characterId, int skinId, string weaponId, int weaponRarity)
        {
            if (string.IsNullOrEmpty(characterId)) return;
            int request = ++showRequest;
            
            
            // Created once and reused. It is set before the first await, so callers can read
            // OutputTexture right after the call returns.
            if (OutputTexture == null)
            {
                OutputTexture = new RenderTexture(renderTextureSize.x, renderTextureSize.y, 32, RenderTextureFormat.ARGB32);
            }

            renderCamera.targetTexture = OutputTexture;
            
            // Old models are destroyed at once, before loading, so the view stays empty until the
            // new model arrives.
            if (currentCharacter != null)
            {
                Destroy(currentCharacter);
            }
            
            if (currentWeapon != null)
            {
                Destroy(currentWeapon);
            }
            
            IArenaCharacterData characterData = AContentProvider.Instance.GetCharacterData(characterId);
            IEquipmentData weaponData = AContentProvider.Instance.GetEquipmentData(weaponId);
            IGraphicLoader graphicLoader = ArenaServiceLocator.GetService<IGraphicLoader>();
            
            // The model key is the model code plus a two-digit skin number; for example, skin 3
            // gives the suffix _03.
            GameObject characterModel = await graphicLoader.LoadCharacterModelAsync($"{characterData.ModelCode}_{skinId:00}");
            // Stop here if another ShowCharacter began during this load. For example, calls A then
            // B get requests 1 and 2; A returns after its await, and only B's model is placed.
            if (request != showRequest) return;
            currentCharacter = Instantiate(characterModel, characterHolder);

            string animatorCode = characterData.AnimatorCode;
            // A weapon suffix selects a weapon-specific animator variant.
            if (!string.IsNullOrEmpty(weaponData.OverrideAnimationSuffix))
            {
                animatorCode += weaponData.OverrideAnimationSuffix;
            }
            
            RuntimeAnimatorController characterAnimatorController = await graphicLoader.LoadAnimatorAsync(animatorCode);
            if (request != showRequest) return;
            currentCharacter.TryGetComponent(out Animator anim);
            // An Animator is added only when a controller loaded; with no controller and no
            // Animator, the model is left without one.
            if (characterAnimatorController != null && anim == null)
            {
                anim = currentCharacter.AddComponent<Animator>();
            }
            if (anim != null)
            {
                anim.runtimeAnimatorController = characterAnimatorController;
            }
            
            GameObject weaponModel = await graphicLoader.LoadEquipmentModelAsync(weaponData.GraphicCode);
            if (request != showRequest) return;
            // The bone name comes from the weapon's attach_bone additional data entry.
            string attachBoneName = weaponData.AdditionalDatas.FirstOrDefault(data=>data.key.Equals("attach_bone")).value;
            
            BaseBoneManager boneManager = currentCharacter.GetComponent<BaseBoneManager>();
            Transform attachBone = boneManager.GetBone(attachBoneName);
            currentWeapon = Instantiate(weaponModel, attachBone);
            // Zero local offset and rotation put the weapon exactly at the bone.
            currentWeapon.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        }
    }
}
