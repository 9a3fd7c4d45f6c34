using System.Windows.Controls;

namespace BRINENOR.Shapes.Common.Connections
{
  /// <summary>
  /// Represents a thumbnail for orthogonal path calculator.
  /// </summary>
  public sealed partial class OrthogonalPathCalculatorThumbnail : UserControl
  {
    public OrthogonalPathCalculatorThumbnail()
    {
      // Loads the XAML content of the thumbnail.
      InitializeComponent();
    }
  }
}
