/*
 * Turns hover callbacks from the Hoverable base into a public isHovered flag and an onHoverChanges
 * event carrying the pointer position. CardButton subscribes to that event to show or hide card
 * info.
 */
using DG.Tweening;
using DG.Tweening.Core.Enums;
using System;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelviNia.UI
{

	public class CardInfoHoverable : Hoverable<Button>
	{
        public System.Action<bool, Vector3> onHoverChanges;

        public bool isHovered { get; private set; }
        public bool PointerHover => pointerHover;

		protected override void OnHover(bool hover, PointerEventData eventData)
		{
			isHovered = hover;

            onHoverChanges?.Invoke(hover, eventData.position);
		}
	}
}
