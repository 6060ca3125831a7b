/*
 * Fills one kill-log row: the first user and hero, the equipment icon, then the second user and
 * hero. Team flags colour the tag and each avatar. Icons load asynchronously, so the row appears
 * before its images.
 */
using CombatSystem.Core;
using UnityEngine;
using deVoid.UIFramework;
using TMPro;
using UnityEngine.UI;

namespace ArenaMode.SolePvpGameplay
{
    public class KillLogItem : MonoBehaviour
    {
        [SerializeField] private Image imageTeamTag;

        [SerializeField] private Color redColor;

        [SerializeField] private Color blueColor;
        
        [SerializeField] private TMP_Text textUserName1;

        [SerializeField] private KillLogHeroAvatar avatar1;

        [SerializeField] private Image imageWeapon;
        
        [SerializeField] private TMP_Text textUsername2;

        [SerializeField] private KillLogHeroAvatar avatar2;

        public void SetData(string username1, string heroId1, bool isHero1RedTeam, string equipmentId, string username2, string heroId2, bool isHero2RedTeam)
        {
            // Only the first hero's team sets the tag colour.
            imageTeamTag.color = isHero1RedTeam ? redColor : blueColor;
            textUserName1.text = username1;
            
            // Hero ids are resolved to content data for their icon paths; the panel passes the
            // suspect as the first hero and the victim as the second.
            IArenaCharacterData characterData1 = AContentProvider.Instance.GetCharacterData(heroId1);
            avatar1.SetData(characterData1.IconPath, isHero1RedTeam);
            
            IEquipmentData weaponData = AContentProvider.Instance.GetEquipmentData(equipmentId);
            ApplyEquipmentIcon(weaponData.IconPath);

            textUsername2.text = username2;
            
            IArenaCharacterData characterData2 = AContentProvider.Instance.GetCharacterData(heroId2);
            avatar2.SetData(characterData2.IconPath, isHero2RedTeam);
        }
        
        private async void ApplyEquipmentIcon(string iconPath)
        {
            try
            {
                Sprite sprite = await ArenaServiceLocator.GetService<IGraphicLoader>().LoadSpriteAsync(iconPath);
                // Unlike the avatars, a null result is assigned here and clears the weapon image.
                imageWeapon.sprite = sprite;
            }
            catch (System.Exception e)
            {
                // Errors are logged, and the weapon image keeps its earlier sprite.
                Debug.LogError(e);
            }
        }
    }
}
