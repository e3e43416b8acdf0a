/*
 * Builds the end-of-session results screen once, in Start. It shows the inclination table or the
 * normal table, as OldVariables.Instance.modeInclinaison selects, and fills it from
 * subjectiveVerticalRotation.resultsContainer.results. Each measure becomes a copy of
 * template_text. The header cells, bars and head-angle rows already placed in the scene are then
 * trimmed to the number of angles or results. Both fill methods size the table from the screen
 * width and the angle count, and the last step logs titledAngleResult.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class FinalResultPanel : MonoBehaviour
{
    public RectTransform Table_Normal;
    public RectTransform Table_Inclinaison;

    public SubjectiveVerticalRotation subjectiveVerticalRotation;




    public GameObject normalModeTable;
    public GameObject inclinaisonModeTable;


    //Normal table
    public Transform containerNormalModeAngle; // Angles de la barre

    public Transform containerNormalModeHeadAngle; // Angles de la tête lorsque le RFT est perturbé

    public Transform containerNormalHeader;


    public Transform containerNormalBar;

    public GameObject template_text;

    public Text text_average;
    public Text text_averageWithoutExtremum;
    public Text text_averageHeadAngle;
    public Text text_maxMeasure;
    public Text text_minMeasure;


    //Inclinaison table
    public Transform[] containerInclinaisonModeAngle;

    public Transform containerInclinaisonHeader;


    public Transform containerInclinaisonBar;

    public Transform containerInclinaisonHorizontalBar;

    public Text[] containerTextHeadAngles;
    private void Start()
    {
        normalModeTable.SetActive(!OldVariables.Instance.modeInclinaison);
        inclinaisonModeTable.SetActive(OldVariables.Instance.modeInclinaison);

        if (OldVariables.Instance.modeInclinaison)
            FillInclinaisonTable(); // Fill results with vertical/Horizontal rotation mode
        else
            FillNormalTable(); // Fill results with vertical rotation mode

        // Runs after either table is filled and only writes to the log.
        FillResumeTable();
    }

    private void FillInclinaisonTable()
    {
        Debug.Log("Fill Inclinaison Table");

        // Resize the table
        float size = (Screen.width - 16 - 16 - 240) / 24f;
        float height = Table_Inclinaison.sizeDelta.y / 8f;
        // Each column gets a 24th of the screen width left after 272 pixels of margins. With a
        // 1920-pixel screen and 12 angles, the column is 1648/24 ≈ 68.67, so x is -1920 + 824 +
        // 240 = -856. Height is one header row plus one row per head angle, with a row taken as an
        // eighth of the current height.
        Table_Inclinaison.sizeDelta = new Vector2(-1920 + size * OldVariables.Instance.angles.Count + 240, height
            * (1 + OldVariables.Instance.headAngles.Count));

        // Fill head angles rows
        for (int i = containerTextHeadAngles.Length - 1; i >= 0; i--)
        {
            // Head-angle rows past headAngles.Count are removed, so the remaining labels line up
            // with the measure rows filled below.
            if (i < OldVariables.Instance.headAngles.Count)
                containerTextHeadAngles[i].text = OldVariables.Instance.headAngles[i].ToString() + "°";
            else
                Destroy(containerTextHeadAngles[i].gameObject);
        }

        // Put measures
        for(int i=0; i<subjectiveVerticalRotation.resultsContainer.results.Count; i++)
        {
            // Results are stored row by row, so result i goes to row floor(i / angles.Count). With
            // 5 angles, result 7 lands in row 1.
            GameObject rodCell = Instantiate(template_text, containerInclinaisonModeAngle[Mathf.FloorToInt((float)i / OldVariables.Instance.angles.Count)]);
            // The template's first child carries the Text that shows the value.
            Text rodText = rodCell.transform.GetChild(0).GetComponent<Text>();
            rodText.text = subjectiveVerticalRotation.resultsContainer.results[i].rodAngle.ToString("F1");
        }

        // Delete useless column
        for (int i = containerInclinaisonHeader.childCount - 1; i > OldVariables.Instance.angles.Count - 1 && i >= 0; i--)
            Destroy(containerInclinaisonHeader.GetChild(i).gameObject);

        // Delete useless bars
        for (int i = containerInclinaisonBar.childCount - 1; i > OldVariables.Instance.angles.Count - 1 && i >= 0; i--)
            Destroy(containerInclinaisonBar.GetChild(containerInclinaisonBar.childCount - 1 - i).gameObject);


        // Destroy only takes effect at the end of the frame, so childCount and GetChild indices
        // stay fixed while these loops run. The header loop above keeps the first angles.Count
        // cells and removes the rest from the end. This loop removes from the front and keeps
        // headAngles.Count + 1 horizontal bars, one per row boundary.
        for (int i = containerInclinaisonHorizontalBar.childCount - 1; i > OldVariables.Instance.headAngles.Count && i >= 0; i--)
            Destroy(containerInclinaisonHorizontalBar.GetChild(containerInclinaisonHorizontalBar.childCount - 1 - i).gameObject);
    }

    private void FillNormalTable()
    {
        // Resize the table
        float size = (Screen.width - 16 - 16 - 240) / 24f;
        // The normal table keeps its designed height because it has only the rod row and the head
        // row.
        Table_Normal.sizeDelta = new Vector2(-1920 + size * OldVariables.Instance.angles.Count + 240, 0);

        // Put measures
        for (int i = 0; i < subjectiveVerticalRotation.resultsContainer.results.Count; i++)
        {
            // Each result adds a cell to the rod-angle row and a matching cell to the head-angle
            // row, so both rows grow in step.
            GameObject rodCell = Instantiate(template_text, containerNormalModeAngle);
            Text rodText = rodCell.transform.GetChild(0).GetComponent<Text>();
            rodText.text = subjectiveVerticalRotation.resultsContainer.results[i].rodAngle.ToString("F1");
            GameObject headCell = Instantiate(template_text, containerNormalModeHeadAngle);
            Text headText = headCell.transform.GetChild(0).GetComponent<Text>();
            headText.text = subjectiveVerticalRotation.resultsContainer.results[i].headAngle.ToString("F1");
        }

        // Delete useless elemnts
        for (int i = containerNormalHeader.childCount - 1; i > subjectiveVerticalRotation.resultsContainer.results.Count - 1 && i >= 0; i--)
            Destroy(containerNormalHeader.GetChild(i).gameObject);

        // Headers are trimmed from the end to results.Count. Bars are taken from the front,
        // leaving the last results.Count children.
        for (int i = containerNormalBar.childCount - 1; i > subjectiveVerticalRotation.resultsContainer.results.Count - 1 && i >= 0; i--)
            Destroy(containerNormalBar.GetChild(containerNormalBar.childCount - 1 - i).gameObject);
    }

    /// <summary>
    /// titledAngleResult is only allocated in inclination mode, so in normal mode only the two
    /// separator lines are logged. Otherwise there is one " ; "-separated line per head angle.
    /// </summary>
    private void FillResumeTable()
    {
        Debug.Log("Session results");
        Debug.Log("---------------------------------------------------");
        if (OldVariables.Instance.titledAngleResult != null)
        {
            for (int i = 0; i < OldVariables.Instance.titledAngleResult.Length; i++)
            {
                string text = "";
                for (int j = 0; j < OldVariables.Instance.titledAngleResult[i].Length; j++)
                    text += OldVariables.Instance.titledAngleResult[i][j].ToString() +" ; ";
                Debug.Log(text);
            }
        }
        Debug.Log("---------------------------------------------------");
    }
}
