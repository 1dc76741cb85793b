/*
 * Cycles through a set of background objects with the arrow keys, keeping one of them active and
 * showing its name in a title label. Start appends the holder's children to the serialized list,
 * and every selection goes through SelectBackground, which wraps the shared currentIndex before it
 * toggles the objects.
 */
using System.Collections.Generic;

using UnityEngine;
using TMPro;

public class BackgroundSwapperTest : MonoBehaviour
{
    [SerializeField]
    GameObject backgroundHolder;

    [SerializeField]
    List<GameObject> backgrounds;

    int currentIndex;

    [SerializeField]
    TextMeshProUGUI titleText;
    // Start is called before the first frame update
    void Start()
    {
        // The children are appended after any entries already assigned in the Inspector.
        foreach (Transform child in backgroundHolder.transform)
        {
            backgrounds.Add(child.gameObject);
        }

        SelectBackground(currentIndex);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            currentIndex++;
            SelectBackground(currentIndex);
            return;
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            currentIndex--;
            SelectBackground(currentIndex);
        }
    }

    void SelectBackground(int index)
    {
        // Wraps currentIndex at both ends; with 3 backgrounds, an index of 3 becomes 0 and an
        // index of -1 becomes 2.
        if (currentIndex >= backgrounds.Count)
        {
            currentIndex = 0;
        }

        if (currentIndex < 0)
        {
            currentIndex = backgrounds.Count - 1;
        }


        for (int i = 0; i < backgrounds.Count; i++)
        {
            bool setTrue = i == currentIndex;
            backgrounds[i].SetActive(setTrue);

            if(setTrue)
            {
                titleText.text = backgrounds[currentIndex].name;
            }
        }
    }
}
