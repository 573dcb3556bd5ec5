/*
 * Inherits all of its behaviour from TabPanel and adds no members.
 */
using DG.Tweening;
using SelviNia.Gameplay;
using UnityEngine;


namespace SelviNia.UI
{
    public class CreditsPanel : TabPanel
    {
    }
}
