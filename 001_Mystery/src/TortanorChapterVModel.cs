/*
 * Holds observable state for a chapter view and has no logic of its own. It exposes one float
 * store for a chapter transition, fifteen boolean stores for control visibility and fifteen float
 * stores for control values, numbered 0 to 14. Each store is created with the object. Readers
 * therefore see 0 for the transition, false for every visibility flag and 0 for every value until
 * something writes to them. Other components read, write or bind to these public fields directly;
 * the class itself never changes them.
 */
using UnityEngine;

public class TortanorChapterVModel : MonoBehaviour {
  /// <summary>
  /// Starts at 0, and nothing in this class moves it.
  /// </summary>
  public MonsterLove.Data.PropertyStore<float> chapterTransition = new MonsterLove.Data.PropertyStore<float>(0);
  /// <summary>
  /// Every visibility flag starts false, so each control stays marked hidden until it is set.
  /// </summary>
  public MonsterLove.Data.PropertyStore<bool> control0Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control1Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control2Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control3Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control4Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control5Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control6Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control7Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control8Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control9Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control10Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control11Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control12Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control13Visible = new MonsterLove.Data.PropertyStore<bool>(false);
  public MonsterLove.Data.PropertyStore<bool> control14Visible = new MonsterLove.Data.PropertyStore<bool>(false);

  /// <summary>
  /// Value stores share index numbers with the visibility flags by name only; the code ties no flag
  /// to any value.
  /// </summary>
  public MonsterLove.Data.PropertyStore<float> control0 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control1 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control2 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control3 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control4 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control5 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control6 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control7 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control8 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control9 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control10 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control11 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control12 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control13 = new MonsterLove.Data.PropertyStore<float>(0);
  public MonsterLove.Data.PropertyStore<float> control14 = new MonsterLove.Data.PropertyStore<float>(0);
}
