/*
 * Holds condition elements of any subclass in one list, created empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionList
{
    public List<Condition.IConditionElement> conditionList;

    public ConditionList()
    {
        conditionList = new List<Condition.IConditionElement>();
    }
}
