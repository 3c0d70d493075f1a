/*
 * On a first launch this loads the menu scene directly; otherwise it waits one frame, reports to
 * Main that the bootloader is ready and shows the loading text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using MonsterLove.Data;

public class Bootloader : MonoBehaviour {
    public TextMeshProUGUI loadingText;
    public Image controllerLayoutImage;
    public Image logo;
    public PropertyStore<bool> isVisible = new PropertyStore<bool>(false);


    void Start () {
        if(Main.firstTime){
            Main.LoadScene(SceneID.Menu);
        }else{
            StartCoroutine(WaitForReady());
        }
    }

	IEnumerator WaitForReady() {
		yield return null;
        Main.ReportBootloaderReady();
        loadingText.text = "LOADING";
    }
}
