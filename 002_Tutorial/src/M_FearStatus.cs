/*
 * Status subtype with no members; all of its state comes from M_Status.
 */
using Newtonsoft.Json;

public class M_FearStatus : M_Status
{
}
