// Stand-in for DOTween's DG.Tweening.Core.DOTweenComponent (not the library): the hidden object that advances every tween each frame.
using UnityEngine;

namespace DG.Tweening.Core
{
	public class DOTweenComponent : MonoBehaviour
	{
		void Update()
		{
			DOTween.Update(Time.deltaTime);
		}

		void OnDestroy()
		{
			DOTween.Clear(this);
		}
	}
}
