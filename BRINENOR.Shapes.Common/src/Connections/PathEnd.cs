/*
 * Mutable description of one path end: its connector, position and decorator size, all set freely
 * after the parameterless constructor.
 */
using System.Windows;
using BRINENOR.Utils;

namespace BRINENOR.Shapes.Common.Connections
{
    public sealed class PathEnd
    {        
        #region Public properties

        public IConnector Connector { get; set; }
        public Point Position { get; set; }
        public double DecoratorSize { get; set; }

        #endregion

        #region Constructors

        public PathEnd()
        {
        }
        
        #endregion
    }
}
