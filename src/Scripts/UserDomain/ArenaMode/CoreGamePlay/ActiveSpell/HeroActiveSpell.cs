/*
 * Keeps the owner as IArenaHero after owner assignment; heroOwner is null when the owner is not a
 * hero.
 */
using Cysharp.Threading.Tasks;
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
	public class HeroActiveSpell : BaseArenaActiveSpell
	{
		protected IArenaHero heroOwner;

		protected override void DoSetSpellOwner(IArenaCharacter character)
		{
			base.DoSetSpellOwner(character);
			heroOwner = spellOwner as IArenaHero;
		}
	}
}
