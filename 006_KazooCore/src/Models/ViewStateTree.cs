/*
 * Holds the navigation state as a tree of ViewStateEntry nodes and round-trips it through JSON.
 * AddOrUpdate places each navigation either at the root, when the subclass says the view model is
 * a root one, or under its parent. The parent is found by id anywhere in the tree, and an existing
 * entry with the same id is reused. Each entry keeps its children keyed by id, an active child,
 * and a stack of earlier children with the most recent first. RemoveChild uses that stack to pick
 * the next active child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kazoo.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CyreTro.Os.App;
using ViewState = Kazoo.Core.Models.ModelViewState;

namespace Kazoo.Core.Models
{
    public class KazooModelViewState: ModelViewState
    {
        /// <summary>
        /// Roots are exactly the view model types that ViewModelLogic.IsKazooViewModel accepts; the
        /// parameters are ignored.
        /// </summary>
        protected override bool IsRootViewModel(INavigationParameters aParameters, Type aVmType)
        {
            return Kazoo.Core.Helpers.ViewModelLogic.IsKazooViewModel(aVmType);
        }
    }

    public interface IModelViewState
    {
        uint Version { get; set; }

        ViewStateEntry BrowsableLeaf { get; set; }
        ViewStateEntry Root { get; set; }
        string Serialise();
        ViewStateEntry AddOrUpdate(INavigationParameters aParameters, Type aVmType);

        ViewStateEntry Find(string aId);
    }

    public abstract class ModelViewState : IModelViewState
    {
        public const int kDefaultVersion = 2;

        protected abstract bool IsRootViewModel(INavigationParameters aParameters, Type aVmType);

        public static IModelViewState Load(string aSerialisedState)
        {
            // Type names let the abstract ModelViewState be materialised as its concrete subclass.
            // Reference preservation keeps Parent back-links and shared entries intact instead of
            // looping or duplicating them.
            return JsonConvert.DeserializeObject<ModelViewState>(aSerialisedState,
                new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.All,
                    TypeNameHandling = TypeNameHandling.All
                });
        }

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this,
                new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.All,
                    TypeNameHandling = TypeNameHandling.All
                });
        }

        /// <summary>
        /// Version 2 is omitted when written and filled in when absent, so a saved state with no
        /// Version field loads as version 2.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [System.ComponentModel.DefaultValue(KazooModelViewState.kDefaultVersion)]
        public uint Version { get; set; }

        public ViewStateEntry BrowsableLeaf { get; set; }
        public ViewStateEntry Root { get; set; }

        public ViewStateEntry AddOrUpdate(INavigationParameters aParameters, Type aVmType)
        {
            if (!IsRootViewModel(aParameters, aVmType))
            {
                Do.Assert(Root != null);
                // A non-root entry with no parent id is hung directly under the root; this writes
                // the root id into the caller's parameters object.
                if (aParameters.ParentId == null)
                {
                    aParameters.ParentId = Root.Parameters.Id;
                }

                var parent = Find(aParameters.ParentId);

                Do.Assert(parent != null);
                Do.Assert(parent.Parameters.Id != aParameters.Id);
                Do.Assert(aParameters.ParentId == parent.Parameters.Id);

                // An existing entry with this id keeps its position, children and stack and only
                // gets the new parameters; otherwise a new entry is attached to the parent.
                var current = Find(aParameters.Id);
                if (current == null)
                {
                    current = new ViewStateEntry(aParameters, aVmType);
                    parent.AddChild(current);
                }
                else
                {
                    current.Parameters = aParameters;
                }

                return current;
            }
            else
            {
                // A second root navigation replaces the root's parameters rather than starting a
                // new tree.
                if (Root == null)
                {
                    Root = new ViewStateEntry(aParameters, aVmType);
                }
                else
                {
                    Root.Parameters = aParameters;
                }

                return Root;
            }
        }

        public ViewStateEntry Find(string aId)
        {
            if (Root != null)
            {
                return Root.Find(aId);
            }

            return null;
        }
    }

    public class ViewStateEntry
    {
        public Dictionary<string, ViewStateEntry> Children { get; set; }
        public List<ViewStateEntry> Stack { get; set; }

        public ViewStateEntry()
        {
            Children = new Dictionary<string, ViewStateEntry>();
            Stack = new List<ViewStateEntry>();
        }

        public ViewStateEntry(INavigationParameters aParameters, Type aType) : this()
        {
            Parameters = aParameters;
            ViewModelType = aType.AssemblyQualifiedName;
        }

        public ViewStateEntry Parent { get; set; }

        /// <summary>
        /// Live view model link only; it is not saved, so a loaded tree has it unset.
        /// </summary>
        [JsonIgnore]
        public Kazoo.Core.ViewModels.Types.INavigableViewModel ViewModel { get; set; }

        public INavigationParameters Parameters { get; set; }

        public string ViewModelType { get; set; }

        public bool Contains(ViewStateEntry aChild)
        {
            return Find(aChild.Parameters.Id) != null;
        }

        /// <summary>
        /// Checks this entry, then its direct children by key, then searches each child subtree
        /// depth first. The first match wins, and null means not found.
        /// </summary>
        public ViewStateEntry Find(string aId)
        {
            if (aId == Parameters.Id)
            {
                return this;
            }

            if (Children.ContainsKey(aId))
            {
                return Children[aId];
            }

            foreach (var c in Children.Values)
            {
                var child = c.Find(aId);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Children are keyed by Parameters.Id, and the child's Parent is set here, which
        /// RemoveChild and PushToTopOfStack assert on.
        /// </summary>
        public void AddChild(ViewStateEntry aChild)
        {
            Do.Assert(aChild.Parameters.ParentId == Parameters.Id);
            Do.Assert(!Children.ContainsKey(aChild.Parameters.Id));
            Do.Assert(aChild.Parent == null);

            Children.Add(aChild.Parameters.Id, aChild);
            aChild.Parent = this;
        }

        /// <summary>
        /// Index 0 is the most recent, and an entry already on the stack is moved rather than
        /// duplicated. Example: stack [B, C], push C gives [C, B].
        /// </summary>
        public void PushToTopOfStack(ViewStateEntry aChild)
        {
            Do.Assert(aChild.Parent == this);
            if (aChild != null)
            {
                if (Stack.Contains(aChild))
                {
                    Stack.Remove(aChild);
                }

                Stack.Insert(0, aChild);
            }
        }

        public void RemoveChild(ViewStateEntry aChild)
        {
            Do.Assert(Children.ContainsKey(aChild.Parameters.Id));
            var currentChild = Children[aChild.Parameters.Id];

            Do.Assert(aChild.Parent == this);
            Do.Assert(currentChild == aChild);

            Children.Remove(aChild.Parameters.Id);
            currentChild.Parent = null;

            if (Stack.Contains(aChild))
            {
                Stack.Remove(aChild);
            }

            // If the removed child was active, the most recent stacked child takes over and leaves
            // the stack. Example: active A, stack [B, C], remove A gives active B, stack [C].
            if (aChild == ActiveChild)
            {
                if (Stack.Count > 0)
                {
                    ActiveChild = Stack.First();
                    Stack.Remove(ActiveChild);
                }
                else
                {
                    ActiveChild = null;
                }
            }
        }

        /// <summary>
        /// Follows active children downwards. If this entry's active child is A and A's is B, the
        /// result is [A, B]; it is empty when there is no active child.
        /// </summary>
        public IEnumerable<ViewStateEntry> ActiveChildStack
        {
            get
            {
                if (ActiveChild == null) return Enumerable.Empty<ViewStateEntry>();
                return new[] {ActiveChild}.Concat(ActiveChild.ActiveChildStack);
            }
        }

        public ViewStateEntry ActiveChild { get; set; }

        public override string ToString()
        {
            return string.Format("ViewStateEntry: {0}, VM:{1}, Child Count:{2}", Parameters, ViewModel,
                Children.Count());
        }
    }
}
