/*
 * Keys that name tutorial steps, with numeric values ascending in declaration order.
 */
namespace Tutorial {
    public enum TutorialKey {
        None                = 0,
        /// <summary>
        /// Intro1 and Intro2 use 10 and 20, so both sort below BuyItemInShop at 100.
        /// </summary>
        Intro1              = 10,
        Intro2              = 20,
        BuyItemInShop       = 100,
        AllMoneySpent       = 200,
        ItemDragAndDrop     = 300,
        BuyMoreItems        = 400,
        MoveUnit            = 500,
        PressFight          = 600,
        Win                 = 700,
        MutationScreen      = 800,
        SimpleMutations     = 900,
        UpgradableMutations = 1000,
        Layout1             = 1100,
        Layout2             = 1200,
        Layout3             = 1300,
        /// <summary>
        /// No key uses 1400; the class skill keys begin at 1500.
        /// </summary>
        BuyItemForClassSkill   = 1500,
        BuyNoviceForClassSkill = 1600,
        GiveItemForClassSkill  = 1700,
        ClassSkillInfo1        = 1800,
        ClassSkillInfo2        = 1900,
        /// <summary>
        /// ClassSkillInfo3 is 1950, between ClassSkillInfo2 at 1900 and Hunger at 2000.
        /// </summary>
        ClassSkillInfo3        = 1950,
        Hunger              = 2000,
        PressFeed           = 2100,
        HungerProgressBar   = 2200,
        SacrificialPit      = 2300,
        FeedingEnd          = 2400,
        Sacrifice1          = 2500,
        Sacrifice2          = 2600,
        Portals             = 2700,
        UnitTooBig = 2800,
        NotEnoughSpace      = 2900,
        HauntedPitDenial    = 3000,
        UnitScrollPortrait  = 3100
    }
}
