/*
 * Fills a dropdown with translated sport names in enum order and enables a validate button when
 * the player picks a different sport. SaveChange writes the choice to the shared Variables and
 * sets GameManager.SPORT_DIRTY.
 */
using System;
using System.Collections.Generic;
using Solvira;
using Solvira.PatientManager;
using Solvira.Utility.UI;
using UnityEngine;
using TMPro;

public class ChangeSportUI : MonoBehaviour
{
    public TMP_Dropdown sportDropdown;
    public ButtonBlock sportValidateButton;

    public Sport selected;

    // Start is called before the first frame update
    void Start()
    {
        Sport[] sports = (Sport[])Enum.GetValues(typeof(Sport));

        sportDropdown.ClearOptions();

        List<string> options = new List<string>();

        // Options follow enum order. OnDropdownChange and ChangeSport convert between option index
        // and Sport with a cast, which relies on the values running 0, 1, 2 and so on.
        foreach(Sport sport in sports)
        {
            options.Add(GPv3.GetTranslation(sport.GetSportTerm()));
        }

        sportDropdown.AddOptions(options);

        ChangeSport(selected);
    }

    public void OnDropdownChange(int pos)
    {
        if((int)selected != pos) {
            selected = (Sport)pos;
            sportValidateButton.interactable = true;
        }
    }

    public void SaveChange()
    {
        PersistentSingleton<Variables>.Instance.Sport = selected;
        GameManager.SPORT_DIRTY = true;
        sportValidateButton.interactable = false;
    }

    public void ChangeSport(Sport sport)
    {
        selected = sport;
        // Sets the value without raising the change event, so OnDropdownChange does not run and
        // the button stays disabled.
        sportDropdown.SetValueWithoutNotify((int)sport);
        sportValidateButton.interactable = false;
    }
}
