/*
 * Holds dialogs by string key, the current dialog, nested event controllers, a string queue
 * serialized through QueueConverter, and free-form internal data.
 */
using Dialogs.Events;
using System.Collections.Generic;

public class M_Dialogs {
    public Dictionary<string, M_Dialog> dialogDictionary;
	public M_Dialog current;

	public C_Event[][][] nextEventControllers;

	[Newtonsoft.Json.JsonConverter(typeof(QueueConverter<string>))]
	public Queue<string> queue = new Queue<string>();

	public Dictionary<string, object> internalData = new Dictionary<string, object>();
}
