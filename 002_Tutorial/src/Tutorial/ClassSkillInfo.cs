/*
 * Three chained tips under BuyItemForClassSkill that explain the class skill group of the class
 * set by the earlier steps. The first two look up the matching group before activation and pass
 * the class, variant count and next goal to the text. Each then clears the group on finish, and
 * the chain runs 1 to 2 to 3.
 */
using MEC;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Tutorial {
  /// <summary>
  /// Saves BuyItemForClassSkill and leads to ClassSkillInfo2.
  /// </summary>
  public class C_ClassSkillInfo1 : C_Tip<M_ClassSkillInfo> {
    static TutorialKey[] keysToSave = new [] {
      TutorialKey.BuyItemForClassSkill
    };
    
    protected override TutorialKey[] KeysToSave => keysToSave;
    protected override TutorialKey Key => TutorialKey.ClassSkillInfo1;
    protected override TutorialKey RootKey => TutorialKey.BuyItemForClassSkill;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      Activate();
    }

    /// <summary>
    /// model.csGroup stays null if no group matches model.classValue, and GetVariables reads it
    /// without a check.
    /// </summary>
    protected override void OnBeforeActivation() {
      var csGroups = session.team.classSkills;
      for (int cg = 0; cg < csGroups.Count; cg++) {
        if (csGroups[cg].classValue == model.classValue) {
          model.csGroup = (M_CSGroup)csGroups[cg];
          break;
        }
      }
    }

    protected override void Finish() {
      base.Finish();
      Next(TutorialKey.ClassSkillInfo2);
      model.csGroup = null;
    }

    protected override Dictionary<string, object> GetVariables() {
      var vars = DictionaryPool<string, object>.Claim();
      var csGroup = model.csGroup;
      vars["class"] = model.classValue;
      vars["variants"] = csGroup.variants;
      // With humansRequired [2,4,6], level 0 gives goal 4. At level 2, 3 >= 3, so goal falls back
      // to the variant count.
      vars["goal"] = csGroup.level + 1 >= csGroup.humansRequired.Count ? csGroup.variants : csGroup.humansRequired[csGroup.level + 1];
      return vars;
    }
  }
  /// <summary>
  /// Same lookup and variables as ClassSkillInfo1, but leads to ClassSkillInfo3.
  /// </summary>
  public class C_ClassSkillInfo2 : C_Tip<M_ClassSkillInfo> {
    static TutorialKey[] keysToSave = new [] {
      TutorialKey.BuyItemForClassSkill
    };
    
    protected override TutorialKey[] KeysToSave => keysToSave;
    protected override TutorialKey Key => TutorialKey.ClassSkillInfo2;
    protected override TutorialKey RootKey => TutorialKey.BuyItemForClassSkill;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void OnBeforeActivation() {
      var csGroups = session.team.classSkills;
      for (int cg = 0; cg < csGroups.Count; cg++) {
        if (csGroups[cg].classValue == model.classValue) {
          model.csGroup = (M_CSGroup)csGroups[cg];
          break;
        }
      }
    }

    protected override void Finish() {
      base.Finish();
      Next(TutorialKey.ClassSkillInfo3);
      model.csGroup = null;
    }

    protected override Dictionary<string, object> GetVariables() {
      var vars = DictionaryPool<string, object>.Claim();
      var csGroup = model.csGroup;
      vars["class"] = model.classValue;
      vars["variants"] = csGroup.variants;
      vars["goal"] = csGroup.level + 1 >= csGroup.humansRequired.Count ? csGroup.variants : csGroup.humansRequired[csGroup.level + 1];
      return vars;
    }
  }
  /// <summary>
  /// Final tip. It sets no group and builds no variables of its own, and only clears the group on
  /// finish.
  /// </summary>
  public class C_ClassSkillInfo3 : C_Tip<M_ClassSkillInfo> {
    protected override TutorialKey Key => TutorialKey.ClassSkillInfo3;
    protected override TutorialKey RootKey => TutorialKey.BuyItemForClassSkill;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void Finish() {
      base.Finish();
      model.csGroup = null;
    }
  }
}
