/*
 * Declares a controller type with no members of its own that implements IController.
 */
using UnityEngine;

public class BaseController : IController
{
}
