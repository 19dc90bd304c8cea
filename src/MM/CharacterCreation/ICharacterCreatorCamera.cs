using UnityEngine;

namespace MM.CharacterCreation
{
	public interface ICharacterCreatorCamera
	{
		void ISetCameraAnchor(Transform _tAnchor);
	}
}
