/// <summary>
/// Session-level triggers, each backed by one static descriptor. The instance properties have
/// setters only, so callers can assign them but can never read them back through the instance.
/// </summary>
public class M_SessionTriggers : Model
{
    public static TriggerProperty _reroll = new();
    public bool reroll { set { _reroll.Set(this, value); } }
    /// <summary>
    /// _beforeFight and _afterFight have no instance property, so code can reach them only through
    /// the static descriptors themselves.
    /// </summary>
    public static TriggerProperty _beforeFight = new();
    public static TriggerProperty _afterFight = new();
    public static TriggerProperty _beforeMove = new();
    public bool beforeMove { set { _beforeMove.Set(this, value); } }
    public static TriggerProperty _movedUnit = new();
    public bool movedUnit { set { _movedUnit.Set(this, value); } }
    /// <summary>
    /// Backed by a ConfirmationProperty rather than a TriggerProperty, yet exposed the same
    /// write-only way as the triggers around it.
    /// </summary>
    public static ConfirmationProperty _allowMove = new();
    public bool allowMove { set { _allowMove.Set(this, value); } }
    public static TriggerProperty _feedClicked = new();
    public bool feedClicked { set { _feedClicked.Set(this, value); } }
    public static TriggerProperty _showMap = new();
    public bool showMap { set { _showMap.Set(this, value); } }
    public static TriggerProperty _unitTooBig = new();
    public bool unitTooBig { set { _unitTooBig.Set(this, value); } }
    public static TriggerProperty _notEnoughSpace = new();
    public bool notEnoughSpace { set { _notEnoughSpace.Set(this, value); } }
    public static TriggerProperty _itemIsDragged = new();
    public bool itemIsDragged { set { _itemIsDragged.Set(this, value); } }
    public static TriggerProperty _itemWasDropped = new();
    public bool itemWasDropped { set { _itemWasDropped.Set(this, value); } }
}
