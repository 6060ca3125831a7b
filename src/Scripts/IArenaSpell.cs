using System;
using System.Collections.Generic;
using Core.Gameplay.Spell;
using UnityEngine;

namespace ArenaMode
{
    // Server, per spell of a character: spell = AGameController.Instance.CreateSpell(data.EntityLogicController);
    // spell.SetSpellOwner(character); spell.LoadSpellData(data); the normal attack also gets
    // LoadAdditionalData(weapon.AdditionalDatas); then SetActive(true). The owner calls Refresh/LateRefresh each
    // server frame, Execute when CanCast(), Interrupt when CanCancel(), SetActive(false) when it stops using it.
    public interface IArenaSpell
    {
        IArenaSpellData SpellData { get; }
        int CurrentState { get; }
        int CurrentCoolDown { get; }
        event Action<int> onChangeState;
        int GetCooldown();
        ISpellIndicator GetIndicator();
        void SetSpellOwner(IArenaCharacter character);
        void LoadSpellData(IArenaSpellData spellData);
        void LoadAdditionalData(IEnumerable<KeyValuePairData> additionalData);
        void SetActive(bool value);
        bool CanCast();
        bool CanCancel();
        void Execute(Vector3 inputDirection, IArenaEntity inputTarget = null);
        void Interrupt();
        void Refresh(float delta);
        void LateRefresh(float lateDelta);
    }

    public interface ISpellIndicator
    {
        void Show();
        void Hide();
        void SetDirection(Vector2 direction);
    }
}
