/*
 * Models a tree of test objects (transformers, bushings, cables, groups and others). Each object
 * owns a collection of child objects and a collection of tests. Children live in a TestObjects
 * collection that knows its owning object, and inserting an object into such a collection points
 * the object back at that collection, so an object finds its parent in two steps: its collection,
 * then that collection's owner. CreateTestObject maps a TestObject.Type to the matching subclass.
 * Clone always builds a fresh instance of the same subclass and fills it through CopyBaseData,
 * which clones children recursively.
 */
namespace SolbeLor.SpectanoEngine.Data
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using SolbeLor.SpectanoEngine.Common.Data;

    /// <summary>
    /// Contains the <see cref="TestObject"/> structure.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TestObjectGroup))]
    [XmlInclude(typeof(TestObjectTransformer))]
    [XmlInclude(typeof(TestObjectBushing))]
    [XmlInclude(typeof(TestObjectCable))]
    [XmlInclude(typeof(TestObjectOther))]
    public abstract class TestObject: ICloneable {
        #region Fields
        /// <summary>
        /// Set to None by the base constructor; each subclass constructor passes its own type
        /// instead.
        /// </summary>
        private TestObject.Type testObjectType;
        /// <summary>
        /// The collection this object sits in, not the parent object itself. It is null for a root
        /// object, and ParentTestObject then returns null.
        /// </summary>
        TestObjects parentTestObjectCollection;
        // Default: Child TestObjects container
        TestObjects children;
        // Default: test object's test collection
        SolbeLor.SpectanoEngine.Data.Tests tests;
        string testObjectName;
        string serialNumber;
        string manufacturer;
        string typeCode;
        int manufactureYear;
        string location;
        int number;
        string testObjectComment;
        #endregion

        #region .ctor
        /// <summary>
        /// Creates the two collections this object owns, each constructed with this object as its
        /// owner. The children collection is what gives added children their parent.
        /// </summary>
        public TestObject() {
            this.testObjectType = Type.None;
            // Default: test object's test collection
            this.tests = new SolbeLor.SpectanoEngine.Data.Tests(this);
            // Default: Child TestObjects container
            this.children = new TestObjects(this);
        }
        /// <summary>
        /// this() runs first, so the collections exist before the name, type and parent collection
        /// are assigned.
        /// </summary>
        public TestObject(string name, Type type, TestObjects parentTestObjectCollection)
            : this() {
            this.testObjectName = name;
            this.testObjectType = type;
            this.parentTestObjectCollection = parentTestObjectCollection;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Goes through the factory, so the None type throws here. The new object is attached to
        /// this object's children collection.
        /// </summary>
        public TestObject AddChildTestObject(string name, Type typeOfObject) { return children.Add(name, typeOfObject); }
        /// <summary>
        /// The collection's InsertItem sets the object's parent collection, so the added object
        /// reports this object as its parent.
        /// </summary>
        public void AddChildTestObject(TestObject testObject) { children.Add(testObject); }
        public void AddTest(SolbeLor.SpectanoEngine.Data.Test test) { tests.Add(test); }

        /// <summary>
        /// Set the pointer to the <see cref="TestObjects"/> collection of which this TestObject is an member
        /// </summary>
        /// <param name="testObjects">The pointer to the parent object test collection</param>
        public void SetTestObjectCollection(TestObjects testObjects) { this.parentTestObjectCollection = testObjects; }

        #region Clone
        /// <summary>
        /// Each subclass implements this by creating an empty instance of itself and filling it
        /// with CopyBaseData.
        /// </summary>
        public abstract object Clone();
        #endregion Clone
        #endregion

        #region Properties
        /// <summary>
        /// Gets and sets the name of the <see cref="TestObject"/>.
        /// </summary>
        [XmlAttribute]
        public string Name {
            get { return this.testObjectName; }
            set { this.testObjectName = value; }
        }

        /// <summary>
        /// Gets and sets the type of the <see cref="TestObject"/>.
        /// </summary>
        [XmlAttribute]
        public TestObject.Type ObjectType { get { return this.testObjectType; } set { this.testObjectType = value; } }
        public string SerialNumber { get { return this.serialNumber; } set { this.serialNumber = value; } }
        public string Manufacturer { get { return this.manufacturer; } set { this.manufacturer = value; } }
        public string TypeCode { get { return this.typeCode; } set { this.typeCode = value; } }
        public string Location { get { return this.location; } set { this.location = value; } }
        public int ManufactureYear { get { return this.manufactureYear; } set { this.manufactureYear = value; } }

        [XmlAttribute]
        public int Number { get { return this.number; } set { this.number = value; } }
        public string Comment { get { return this.testObjectComment; } set { this.testObjectComment = value; } }
        /// <summary>
        /// Derived from the current children collection's Count, so replacing ChildTestObjects
        /// changes this result too.
        /// </summary>
        public bool HasChildren { get { return this.ChildTestObjects.Count > 0; } }
        /// <summary>
        /// Replacing the collection does not re-point the items already in it. They keep reporting
        /// the owner that the new collection was constructed with.
        /// </summary>
        public TestObjects ChildTestObjects { get { return this.children; } set { this.children = value; } }
        public SolbeLor.SpectanoEngine.Data.Tests Tests { get { return this.tests; } set { this.tests = value; } }
        /// <summary>
        /// Resolved through the collection's owner. A collection constructed with a null owner also
        /// yields null here.
        /// </summary>
        public TestObject ParentTestObject {
            get {
                if (this.parentTestObjectCollection == null)
                    return null;
                else
                    return this.parentTestObjectCollection.GetParentTestObject();
            }
        }
        public string ParentTestObjectName {
            get {
                if (this.ParentTestObject != null)
                    return this.ParentTestObject.Name;
                else
                    return null;
            }
        }
        #endregion

        #region Serialization
        #region Type Enum
        /// <summary>
        /// None is the default and has no subclass. CreateTestObject throws for it, and
        /// GetTypeFromString returns it for unparseable text.
        /// </summary>
        public enum Type {
            Transformer,
            Bushing,
            Cable,
            Other,
            Group,
            None,
        }
        #endregion Type Enum

        /// <summary>
        /// Returns the <see cref="TestObject.Type"/> from its string representation.
        /// </summary>
        /// <param name="typeAsString"></param>
        /// <returns></returns>
        public static TestObject.Type GetTypeFromString(string typeAsString) {
            if (typeAsString == "Folder")
                typeAsString = "Group"; // Makes it compatible to older xml files
            // Enum.Parse without ignoreCase is case-sensitive. "Cable" gives Type.Cable, while
            // "cable", an unknown name or null throws, and the catch turns that into None.
            try {
                return (Type)Enum.Parse(typeof(Type), typeAsString);
            } catch {
                return Type.None;
            }
        }

        /// <summary>
        /// Only sets the back-pointer; the object is not inserted into the collection.
        /// TestObjects.Add relies on this and inserts it afterwards.
        /// </summary>
        public static TestObject CreateTestObject(string name, Type typeOfTestObject, TestObjects parentTestObjectCollection) {
            TestObject testObject = TestObject.CreateTestObject(name, typeOfTestObject);
            testObject.parentTestObjectCollection = parentTestObjectCollection;
            return testObject;
        }

        /// <summary>
        /// Each subclass's name-only constructor leaves the parent collection null. Passing None,
        /// or any value outside the listed cases, throws.
        /// </summary>
        public static TestObject CreateTestObject(string name, Type typeOfTestObject) {
            switch (typeOfTestObject) {
                case Type.Transformer:
                    return new TestObjectTransformer(name);
                case Type.Bushing:
                    return new TestObjectBushing(name);
                case Type.Cable:
                    return new TestObjectCable(name);
                case Type.Group:
                    return new TestObjectGroup(name);
                case Type.Other:
                    return new TestObjectOther(name);
                default:
                    throw new Exception("Cannot create a test object of type " + typeOfTestObject.ToString());
            }
        }

        #region Clone
        /// <summary>
        /// The copy keeps whatever parent collection it already had, which is none for an object
        /// built by Clone, so the result is a detached root until it is added somewhere. Children
        /// are cloned recursively and inserted into the copy's own collection, which re-points each
        /// cloned child at the copy. ObjectType is copied even though the subclass constructor
        /// already set it.
        /// </summary>
        protected void CopyBaseData(TestObject copy) {
            copy.Name = this.Name;
            // The copy keeps its own collections and gets copies of the children and tests.
            foreach (TestObject child in this.ChildTestObjects)
                copy.ChildTestObjects.Add((TestObject)child.Clone());
            copy.Comment = this.Comment;
            copy.Location = this.Location;
            copy.ManufactureYear = this.ManufactureYear;
            copy.Manufacturer = this.Manufacturer;
            copy.Number = this.Number;
            copy.ObjectType = this.ObjectType;
            copy.SerialNumber = this.SerialNumber;
            foreach (TestBase test in this.Tests)
                copy.Tests.Add(ObjectCloner.Clone(test));
            copy.TypeCode = this.TypeCode;
        }
        #endregion Clone
        #endregion Serialization
    }
    #region Specialized TestObjects
    #region TestObjectGroup
    /// <summary>
    /// This <see cref="TestObject"/> groups different sorts of Tests without test
    /// specific information
    /// </summary>
    [Serializable]
    public class TestObjectGroup: TestObject {
        #region .ctor
        /// <summary>
        /// The parameterless constructor is the one Clone uses, and it is also the form
        /// XmlSerializer requires.
        /// </summary>
        public TestObjectGroup()
            : base(null, TestObject.Type.Group, null) {
        }
        /// <summary>
        /// Group is the only subclass with a constructor that also takes the collection the object
        /// belongs to.
        /// </summary>
        public TestObjectGroup(string name, TestObjects testObjectCollection)
            : base(name, TestObject.Type.Group, testObjectCollection) {
        }
        public TestObjectGroup(string name)
            : base(name, TestObject.Type.Group, null) {
        }
        #endregion

        #region Clone
        /// <summary>
        /// Creating a TestObjectGroup keeps the clone's runtime type, so the XmlInclude list on the
        /// base still covers it.
        /// </summary>
        public override object Clone() {
            TestObjectGroup clone = new TestObjectGroup();
            base.CopyBaseData(clone);
            return clone;
        }
        #endregion Clone
    }
    #endregion TestObjectGroup
    #region TestObjectTransformer
    /// <summary>
    /// A transformer under test
    /// </summary>
    [Serializable]
    public class TestObjectTransformer: TestObject {
        #region .ctor
        public TestObjectTransformer()
            : base(null, TestObject.Type.Transformer, null) {
        }
        public TestObjectTransformer(string name)
            : base(name, TestObject.Type.Transformer, null) {
        }
        #endregion

        #region Clone
        public override object Clone() {
            TestObjectTransformer clone = new TestObjectTransformer();
            base.CopyBaseData(clone);
            return clone;
        }
        #endregion Clone
    }
    #endregion TestObjectTransformer
    #region TestObjectBushing
    /// <summary>
    /// A bushing under test
    /// </summary>
    [Serializable]
    public class TestObjectBushing: TestObject {
        #region .ctor
        public TestObjectBushing()
            : base(null, TestObject.Type.Bushing, null) {
        }
        public TestObjectBushing(string name)
            : base(name, TestObject.Type.Bushing, null) {
        }
        #endregion

        #region Clone
        public override object Clone() {
            TestObjectBushing clone = new TestObjectBushing();
            base.CopyBaseData(clone);
            return clone;
        }
        #endregion Clone
    }
    #endregion TestObjectBushing
    #region TestObjectCable
    /// <summary>
    /// A cable under test
    /// </summary>
    [Serializable]
    public class TestObjectCable: TestObject {
        #region .ctor
        public TestObjectCable()
            : base(null, TestObject.Type.Cable, null) {
        }
        public TestObjectCable(string name)
            : base(name, TestObject.Type.Cable, null) {
        }
        #endregion

        #region Clone
        public override object Clone() {
            TestObjectCable clone = new TestObjectCable();
            base.CopyBaseData(clone);
            return clone;
        }
        #endregion Clone
    }
    #endregion TestObjectCable
    #region TestObjectOther
    /// <summary>
    /// Any other insulation under test
    /// </summary>
    [Serializable]
    public class TestObjectOther: TestObject {
        #region .ctor
        public TestObjectOther()
            : base(null, TestObject.Type.Other, null) {
        }
        public TestObjectOther(string name)
            : base(name, TestObject.Type.Other, null) {
        }
        #endregion

        #region Clone
        public override object Clone() {
            TestObjectOther clone = new TestObjectOther();
            base.CopyBaseData(clone);
            return clone;
        }
        #endregion Clone
    }
    #endregion TestObjectOther
    #endregion Specialized TestObjects

    /// <summary>
    /// The child test objects of a test object. An object added here knows this collection and,
    /// through it, its parent.
    /// </summary>
    [Serializable]
    public class TestObjects: System.Collections.ObjectModel.Collection<TestObject> {
        /// <summary>
        /// The object that owns this collection. Fixed at construction, and it is what the items
        /// report as their parent.
        /// </summary>
        private readonly TestObject parentTestObject;

        public TestObjects(TestObject parentTestObject) {
            this.parentTestObject = parentTestObject;
        }

        public TestObject GetParentTestObject() { return parentTestObject; }

        /// <summary>
        /// The factory sets the back-pointer, and Add then goes through InsertItem, which sets the
        /// same pointer again.
        /// </summary>
        public TestObject Add(string name, TestObject.Type typeOfObject) {
            TestObject testObject = TestObject.CreateTestObject(name, typeOfObject, this);
            Add(testObject);
            return testObject;
        }

        /// <summary>
        /// Collection&lt;T&gt;.Add and Insert both route through InsertItem, so any object added
        /// either way gets its back-pointer set.
        /// </summary>
        protected override void InsertItem(int index, TestObject item) {
            // The base insert runs first. If it throws, for example on an index out of range, the
            // item's pointer is left unchanged.
            base.InsertItem(index, item);
            item.SetTestObjectCollection(this);
        }
    }
}
