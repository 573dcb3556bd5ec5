/*
 * Row with a localized label, an optional icon and a TMP input field, bound to a building, an
 * extra card or a map ranking. Each Set method fills the label, icon and text, then adds an
 * onValueChanged listener that reparses the field and reports the bound key with the integer
 * value. Listeners are only added here and never removed, so every binding made on one row keeps
 * reporting edits.
 */
using Mirror.FizzySteam;
using System;
using SelviNia.Configs;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.UI;
using SelviNia.Loca;
using TMPro;
using UnityEngine.EventSystems;

namespace SelviNia.UI
{
    public class NumInputButton : MonoBehaviour
    {
        [SerializeField] private TMPLocalization loca;
        [SerializeField] private Image icon;

        [SerializeField] public TMP_InputField input;


        public void SetBuilding(Building building, string value, Action<BuildingType, int> onValueChanged)
        {
            loca.SetLoca(building.BuildingLoca);
            icon.sprite = building.Image;
            // The text is set before the listener is added, so this initial value is not reported
            // to the new callback.
            input.text = value;

            input.onValueChanged.AddListener((string val) =>
            {
                onValueChanged?.Invoke(building.BuildingType, GetValueAsInt());
            });
        }

        public void SetExtra(ExtraCard extra, string value, Action<ExtraCardType, int> onValueChanged)
        {
            loca.SetLoca(extra.CardLoca);
            icon.sprite = extra.Image;
            input.text = value;

            input.onValueChanged.AddListener((string val) =>
            {
                onValueChanged?.Invoke(extra.CardType, GetValueAsInt());
            });
        }

        public void SetMapRanking(MapRanking ranking, string value, Action<MapRanking, int> onValueChanged)
        {
            loca.SetLoca(ranking.ToLocaId());
            input.text = value;

            input.onValueChanged.AddListener((string val) =>
            {
                onValueChanged?.Invoke(ranking, GetValueAsInt());
            });
        }

        public int GetValueAsInt()
        {
            int val = 0;
            // TryParse leaves 0 for text that is not an int, so "", "-" or "abc" read as 0, while
            // "12" reads as 12.
            int.TryParse(input.text, out val);

            return val;
        }

        public void SetInputValue(string value)
        {
            input.text = value;
        }

        public void SetLoca(string locaId)
        {
            loca.SetLoca(locaId);
        }

        public void SetImage(Sprite image)
        {
            icon.sprite = image;
            // A null sprite hides the icon object instead of showing an empty image.
            icon.gameObject.SetActive(image != null);
        }

        public void AddOnValueChangedCallback(Action<string> onValueChanged)
        {
            // This overload passes the raw text without parsing it.
            input.onValueChanged.AddListener((string value) =>
            {
                onValueChanged?.Invoke(value);
            });
        }

        public void AddOnValueChangedCallback(Action<int> onValueChanged)
        {
            input.onValueChanged.AddListener((string value) =>
            {
                onValueChanged?.Invoke(GetValueAsInt());
            });
        }

        public void SetLocaText(string locaId)
        {
            loca.SetLoca(locaId);
        }
    }
}
