using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace BRINENOR.Shapes.Common.Connections
{
  /// <summary>
  /// Provides styles for <see cref="LineEndDecorator"/> class.
  /// </summary>
  public static class LineEndDecoratorStyles
  {
    /// <summary>
    /// Gets a style for arrow line ends.
    /// </summary>
    public static Style Arrow
    {
      get
      {
        ResourceDictionary resources = LoadResources();
        // Returns null when the key is missing or the entry is not a Style.
        return resources["Arrow"] as Style;
      }
    }

    /// <summary>
    /// Gets a style for circle line ends.
    /// </summary>
    public static Style Circle
    {
      get
      {
        ResourceDictionary resources = LoadResources();
        return resources["Circle"] as Style;
      }
    }

    /// <summary>
    /// Gets a style for rhombus line ends.
    /// </summary>
    public static Style Rhombus
    {
      get
      {
        ResourceDictionary resources = LoadResources();
        return resources["Rhombus"] as Style;
      }
    }

    /// <summary>
    /// Gets a style for cross line ends.
    /// </summary>
    public static Style Cross
    {
      get
      {
        ResourceDictionary resources = LoadResources();
        return resources["Cross"] as Style;
      }
    }

    /// <summary>
    /// Loads resources from a XAML file if necessary and then returns the result of that action.
    /// </summary>
    private static ResourceDictionary LoadResources()
    {
      // The dictionary is loaded once and shared by all four style getters; later calls reuse it.
      if (_resourceDictionary == null)
      {
        Assembly assembly = typeof(LineEndDecoratorStyles).Assembly;
        Stream stream = null;

        try
        {
          // The resource name must match the embedded XAML file's namespace and file name exactly,
          // or the stream is null.
          stream = assembly.GetManifestResourceStream("BRINENOR.Shapes.Common.Connections.Resources.xaml");
          
          using (var reader = new StreamReader(stream))
          {
            // The reader now owns the stream and disposes it, so the field is cleared to keep the
            // finally block from disposing it twice.
            stream = null;
            _resourceDictionary = XamlReader.Load(reader.ReadToEnd()) as ResourceDictionary;
          }
        }
        finally
        {
          if (stream != null)
          {
            stream.Dispose();
          }
        }
      }

      // If the XAML root is not a ResourceDictionary this stays null and the load is tried again
      // on the next call.
      return _resourceDictionary;
    }

    private static ResourceDictionary _resourceDictionary;
  }
}
