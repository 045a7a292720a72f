// Stand-in for the test executive's results manager: measurements open result fields, add
// values and publish; each open and publish is handed to the result adapters, which judge and
// store the test points.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Agilent.TMDeveloper.ComponentModel;

namespace Agilent.TMDeveloper.ComponentModel
{
    public enum PropertyKinds { Independent, Dependent, Condition, DataMeasured, Datum, Measurand, Result }

    [AttributeUsage(AttributeTargets.All)]
    public class PropertyKindAttribute : Attribute
    {
        public PropertyKindAttribute(PropertyKinds kind) { Kind = kind; }
        public PropertyKinds Kind { get; private set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class UnitsAttribute : Attribute
    {
        public UnitsAttribute(string units) { Units = units; }
        public string Units { get; private set; }
    }
}

namespace Agilent.TMDeveloper.ComponentModel.Services.Runtime
{
    using Agilent.TMDeveloper.ComponentModel;

    /// <summary>Yes for a value that names the condition (an independent variable).</summary>
    public enum Parametric { No, Yes }

    public interface IResultsService
    {
        void Open(object measurement, string name, string kind = null, params Attribute[] attributes);
        void AddValue(object measurement, string name, object value, params Attribute[] attributes);
        void AddValue(object measurement, string name, double value, string units);
        void Publish(object measurement);
    }

    /// <summary>The values of a field, walked by the adapters.</summary>
    public class ResultFieldCollection : IEnumerable
    {
        readonly List<ResultField> mFields = new List<ResultField>();
        int mPosition;

        internal void Add(ResultField f) { mFields.Add(f); }
        public int Count { get { return mFields.Count; } }
        public ResultField this[int i] { get { return mFields[i]; } }

        /// <summary>Rewinds the walk to the first value.</summary>
        public void Reset() { mPosition = 0; }

        public IEnumerator GetEnumerator()
        {
            for (; mPosition < mFields.Count; mPosition++) yield return mFields[mPosition];
            mPosition = 0;
        }
    }

    /// <summary>A group opened by a measurement, or one value added to it.</summary>
    public class ResultField
    {
        internal ResultField(string name, string kind, ResultField parent)
        {
            Name = name;
            Kind = kind ?? name;
            Parent = parent;
        }

        public string Name { get; private set; }
        public string Kind { get; private set; }
        public ResultField Parent { get; private set; }
        public object Value { get; internal set; }
        public string Units { get; internal set; } = "";
        public Parametric Parametric { get; internal set; }
        public bool IsValue { get; internal set; }

        /// <summary>The values added to this group.</summary>
        public ResultFieldCollection ChildFields { get; } = new ResultFieldCollection();
        /// <summary>The groups opened inside this group.</summary>
        public List<ResultField> Groups { get; } = new List<ResultField>();

        public bool IsKind(string kind) { return string.Equals(Kind, kind, StringComparison.OrdinalIgnoreCase); }
        public bool IsTestPoint { get { return IsKind("TestPoint"); } }

        public string Path { get { return Parent == null ? Name : Parent.Path + "/" + Name; } }

        /// <summary>A value of this group by name (the first one), or null.</summary>
        public ResultField this[string name]
        {
            get { return ChildFields.Cast<ResultField>().FirstOrDefault(f => f.Name == name); }
        }
    }

    [DesignerCategory("Code")]
    public class ResultsManager : Agilent.CalTest.Common.Services.CalTestService, IResultsService
    {
        readonly Dictionary<object, ResultField> mCurrent = new Dictionary<object, ResultField>();

        public List<TmrResultsAdapter> Adapters { get; } = new List<TmrResultsAdapter>();

        /// <summary>Every field published, in order (the run's record).</summary>
        public List<ResultField> Published { get; } = new List<ResultField>();

        /// <summary>The field most recently opened.</summary>
        public ResultField CurrentField { get; private set; }

        public void Open(object measurement, string name, string kind = null, params Attribute[] attributes)
        {
            ResultField parent;
            mCurrent.TryGetValue(measurement, out parent);
            var f = new ResultField(name, kind, parent);
            if (parent != null) parent.Groups.Add(f);
            mCurrent[measurement] = f;
            CurrentField = f;
            foreach (TmrResultsAdapter a in Adapters.ToList())
            {
                a.Module = measurement;
                a.ResultsStarted(this, f.Path);
            }
        }

        public void AddValue(object measurement, string name, object value, params Attribute[] attributes)
        {
            ResultField group = Group(measurement, name);
            var f = new ResultField(name, "Value", group) { Value = value, IsValue = true };
            foreach (Attribute a in attributes ?? new Attribute[0])
            {
                var kind = a as PropertyKindAttribute;
                if (kind != null && (kind.Kind == PropertyKinds.Independent || kind.Kind == PropertyKinds.Condition || kind.Kind == PropertyKinds.Measurand))
                    f.Parametric = Parametric.Yes;
                var units = a as UnitsAttribute;
                if (units != null) f.Units = units.Units ?? "";
            }
            group.ChildFields.Add(f);
        }

        public void AddValue(object measurement, string name, double value, string units)
        {
            ResultField group = Group(measurement, name);
            group.ChildFields.Add(new ResultField(name, "Value", group) { Value = value, Units = units ?? "", IsValue = true });
        }

        public void Publish(object measurement)
        {
            ResultField f;
            if (!mCurrent.TryGetValue(measurement, out f) || f == null)
                throw new InvalidOperationException("Publish with no open result field");
            Published.Add(f);
            foreach (TmrResultsAdapter a in Adapters.ToList())
            {
                a.Module = measurement;
                a.ResultsPublished(this, f.Path, f);
            }
            if (f.Parent == null) mCurrent.Remove(measurement);
            else mCurrent[measurement] = f.Parent;
            CurrentField = f.Parent;
        }

        ResultField Group(object measurement, string name)
        {
            ResultField group;
            if (!mCurrent.TryGetValue(measurement, out group) || group == null)
                throw new InvalidOperationException("Value " + name + " added with no open result field");
            return group;
        }
    }

    /// <summary>Receives the results as they are opened and published.</summary>
    public class TmrResultsAdapter
    {
        protected IStatusService mStatus;

        public TmrResultsAdapter(IStatusService status) { mStatus = status; }

        /// <summary>The measurement whose results are being handed on.</summary>
        public object Module { get; internal set; }

        public virtual void ResultsStarted(ResultsManager resultsManager, string resultsFieldPath) { }

        public virtual void ResultsPublished(ResultsManager resultsManager, string resultsFieldPath, ResultField resultsField) { }
    }
}
