// Plain stand-in for the Telerik diagram control library (a renderer, not available here): only the
// types and members that WPFDiagram's MainWindow uses, so that the program builds and its snapping
// rules can run.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Diagrams.Core;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Diagrams")]

namespace Telerik.Windows.Controls.Diagrams
{
    public class RadDiagram : Control
    {
        public ServiceLocator ServiceLocator { get; } = new ServiceLocator();
    }
}

namespace Telerik.Windows.Diagrams.Core
{
    public class ServiceLocator
    {
        /// <summary>
        /// Only the snapping service is registered, so GetService gives null for any other service,
        /// unlike RadDiagram.
        /// </summary>
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>
        {
            { typeof(ISnappingService), new SnappingService() }
        };

        public T GetService<T>() where T : class
        {
            object service;
            return services.TryGetValue(typeof(T), out service) ? (T)service : null;
        }
    }

    public interface ISnappingService
    {
        void SetSnappingEngine(SnappingEngine engine);
    }

    public class SnappingService : ISnappingService
    {
        public SnappingEngine Engine { get; private set; }

        /// <summary>
        /// The engine is only stored and never called, since nothing is dragged or drawn here.
        /// </summary>
        public void SetSnappingEngine(SnappingEngine engine) { Engine = engine; }
    }

    public class SnappingItem
    {
        public Rect CurrentBounds { get; set; }
    }

    public class MatchingInfo
    {
        public MatchingInfo(double delta) { Delta = delta; }

        public double Delta { get; set; }

        public List<double> MatchingPoints { get; } = new List<double>();

        public void AddMatchingPoint(double point) { MatchingPoints.Add(point); }
    }

    public class SnappingEngine
    {
        protected virtual MatchingInfo GetHorizontalMatchingOverride(SnappingItem itemToSnap, SnappingItem staticItem)
        {
            return new MatchingInfo(double.NaN);
        }

        protected virtual MatchingInfo GetVerticalMatchingOverride(SnappingItem itemToSnap, SnappingItem staticItem)
        {
            return new MatchingInfo(double.NaN);
        }
    }
}
