/// <summary>
/// Static facade over one shared instance: each static property reads or writes the matching field
/// of Instance, so Instance must be assigned before any of them is used.
/// </summary>
public class BaseServices {
   public static BaseServices Instance;

   private Variables variables;
   private ILocalizationProvider language;
   private Instantiator instantiator;

   public static Variables Variables {
      get { return Instance.variables; }
      set { Instance.variables = value; }
   }

   public static ILocalizationProvider Language {
      get { return Instance.language; }
      set { Instance.language = value; }
   }

   public static Instantiator Instantiator {
      get { return Instance.instantiator; }
      set { Instance.instantiator = value; }
   }
}
