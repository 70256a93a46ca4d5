using System;
using System.Collections.Generic;

using System.Linq;

namespace Vector.CANoe.NodeLayer.Configuration
{
    /// <summary>
    ///   Holds CANoe configuration parameters which cannot be changed after CANoe was started completely
    /// </summary>
    public
      class
        ParameterHolder
      : ParentCollectionRetrieval,
        INamed,
        IKeyed<string>,
        IInfoed
    {
      #region Public Properties

      /// <summary>
      ///   Add useful object as tag
      /// </summary>

      public object Tag;

      #endregion

      #region Properties

      /// <summary>
      ///   Holded parameters
      /// </summary>

      private string mName;
      private string mInfo;
      private Parameter.Groups mParameterGroups;
      private Parameter.Parameters mParameters;
      private bool mLegacy;

      #endregion

      #region Constructors

      /// <summary>
      ///   Helper constructor for ECU, Node, and NodeLayer;
      ///   must not be public: ctor is protected
      /// </summary>
      /// <param name="oName">
      ///   Name of the ECU, Node, or NodeLayer
      /// </param>
      protected
        ParameterHolder(string oName, string oInfo)
      {
        // Both null and the empty string are refused, so every holder has a non-empty name that
        // Key and Namespace rely on.
        Util.ThrowArgumentNullExceptionIfNull(oName, "oName");

        if (oName == "")
        {
          throw new System.ArgumentException("Name must not be an empty String", "oName");
        }

        mName = oName;
        mInfo = oInfo;
        // The groups and parameters collections are created with this holder as owner, so they are
        // never null after construction.
        mParameterGroups = new Parameter.Groups(this);
        mParameters  = new Parameter.Parameters(this);
        mLegacy = false;
      }

      #endregion

      #region Public Methods

      public ParameterHolder
        ParentParameterHolder
      {
        get
        {
          // A holder that is not yet in a collection has no parent and is treated as a tree root.
          if(ParentCollection != null)
          {
            return ParentCollection.ParentParameterHolder;
          }
          else
          {
            return null;
          }
        }
      }


      /// <summary>
      ///   Name of the parameter holder
      /// </summary>
      public string
        Name
      {
        get
        {
          return mName;
        }

        protected set
        {
          mName = value;
        }
      }


      /// <summary>
      ///   Name of the parameter holder
      /// </summary>
      public virtual string
        Key
      {
        get
        {
          return Name;
        }
      }


      /// <summary>
      ///   location of the <see cref="ParameterHolder"/> in the parameter tree
      ///   beginning with the ECU 
      /// </summary>
      /// <returns>
      ///   Namespace of the <see cref="ParameterHolder"/> 
      /// </returns>
      public virtual Parameter.Namespace
        Namespace
      {
        get
        {
          if(ParentCollection != null)
          {
            // The path is built from the parent collection's namespace plus this key, so a holder
            // under A with key B yields [A, B].
            return ParentCollection.Namespace + Key;
          }
          else
          {
            // A root holder's namespace holds only its own key.
            return new Parameter.Namespace(new string[] {Key});
          }
        }
      }


      /// <summary>
      ///   If Namespace of the parameter is not empty mParameterGroup is updated recursively,
      ///   otherwise the parameter is added to mParameter,
      ///   the old parameter is updated if there already exist one with the same name. 
      /// </summary>

      internal
        void
      AddAsLegacyParameterOrUpdateParameterValue(Parameter.Namespace oGroupNamespace, Parameter.Base oParameter)
      {
        // The bool conversion of the namespace decides whether any group segments remain to walk
        // down.
        if ((bool) oGroupNamespace)
        {
          Parameter.Group oGroup;
          // Only the first segment is resolved at this level; groups that are missing are created
          // on demand and marked Legacy.
          if(ParameterGroups.Contains(oGroupNamespace[0]))
          {
            oGroup = ParameterGroups[oGroupNamespace[0]];
          }
          else
          {
            oGroup = AddNewGroup(oGroupNamespace[0], (string) null);
            oGroup.Legacy = true;
          }

          // Clone(1) passes the namespace minus its first segment, so [G1, G2] descends into G1
          // with [G2] until nothing is left.
          oGroup.AddAsLegacyParameterOrUpdateParameterValue(oGroupNamespace.Clone(1), oParameter);
        }
        else
        {
          AddAsLegacyParameterOrUpdateParameterValue(oParameter);
        }
      }


      /// <summary>
      ///   If there already exist parameter with the same name its value is updated, 
      ///   otherwise the parameter is added to mParameter.
      /// </summary>
      private
        void
      AddAsLegacyParameterOrUpdateParameterValue(Parameter.Base oParameter)
      {
        // An existing parameter with the same key keeps its identity; only its value is copied
        // across, and only when it is not ReadOnly.
        if (Parameters.Contains(oParameter.Key))
        {
          Parameter.Base oOldParameter = Parameters[oParameter.Key];
          if(!oOldParameter.ReadOnly)
            oOldParameter.ValueObject = oParameter.ValueObject;
        }
        else
        {
          // Only parameters that are newly added get the Legacy flag; updated ones keep theirs.
          oParameter.Legacy = true;
          Parameters.Add(oParameter);
        }
      }


      /// <summary>
      ///   Adds a new parameter group as a child of mParameterGroup
      /// </summary>
      /// <param name="oName">
      ///   Name of the new group
      /// </param>
      /// <param name="oGroup">
      ///   Group which receives the new group as a child element.
      ///   If <see langword="null"/>/<see langword="Nothing"/>/<see langref="nullptr"/>,
      ///   the group is added as a child element of this instance.
      /// </param>
      public
        Parameter.Group
      AddNewGroup(string oName, Parameter.Group oGroup)
      {
          return AddNewGroup(oName, oGroup, null);
      }

      /// <summary>
      ///   Adds a new parameter value group to mParameterGroups
      /// </summary>
      /// <param name="oName">
      ///   Name of the new group
      /// </param>
      /// <param name="oGroup">
      ///   Group which receives the new group as a child element.
      ///   If <see langword="null"/>/<see langword="Nothing"/>/<see langref="nullptr"/>,
      ///   the group is added to the ParameterHolder
      /// </param>
      /// <param name="oInfo">
      ///   Information about the the new group
      /// </param>
      public
        Parameter.Group
      AddNewGroup(string oName, Parameter.Group oGroup, string oInfo)
      {
        // The new group goes into this holder's group collection whatever oGroup is; oGroup is
        // only passed to the Group constructor.
        Parameter.Group oNewGroup = new Parameter.Group(oName, oGroup, oInfo);
        mParameterGroups.Add(oNewGroup);
        return oNewGroup;
      }

      /// <summary>
      ///   Adds a new parameter value group to mParameterGroups
      /// </summary>
      /// <param name="oName">
      ///   Name of the new group
      /// </param>
      /// <param name="oParameter">
      ///   Parameter the group itself describes.
      ///   If <see langword="null"/>/<see langword="Nothing"/>/<see langref="nullptr"/>,
      ///   the group is added to the ParameterHolder
      /// </param>
      public
        Parameter.Group
      AddNewGroup(string oName,
                  Parameter.Base oParameter)
      {
          return AddNewGroup(oName, oParameter, null);
      }

      /// <summary>
      ///   Adds a new parameter value group to mParameterGroups
      /// </summary>
      /// <param name="oName">
      ///   Name of the new group
      /// </param>
      /// <param name="oParameter">
      ///   Parameter the group itself describes.
      ///   If <see langword="null"/>/<see langword="Nothing"/>/<see langref="nullptr"/>,
      ///   the group is added to the ParameterHolder
      /// </param>
      /// <param name="oInfo">
      ///   Information about the the new group
      /// </param>
      public
        Parameter.Group
      AddNewGroup(string oName,
                  Parameter.Base oParameter,
                  string oInfo)
      {
        Parameter.Group oNewGroup = new Parameter.Group(oName, oParameter, oInfo);
        mParameterGroups.Add(oNewGroup);
        return oNewGroup;
      }


      /// <summary>
      ///   Adds a new parameter value group to mParameterGroups, used by legacy code
      /// </summary>
      /// <param name="oName">
      ///   Name of the new group
      /// </param>
      /// <param name="oInfo">
      ///   Information about the the new group
      /// </param>
      private
        Parameter.Group
      AddNewGroup(string oName, string oInfo)
      {
        Parameter.Group oNewGroup = new Parameter.Group(oName, oInfo);
        mParameterGroups.Add(oNewGroup);
        return oNewGroup;
      }


      /// <summary>
      ///   Child groups
      /// </summary>
      public
        Parameter.Groups
      ParameterGroups
      {
        get
        {
          return mParameterGroups;
        }
      }


      /// <summary>
      ///   Enumerates all groups in this ParameterHolder
      /// </summary>
      public virtual
        IEnumerable<Parameter.Group>
      AllParameterGroups
      {
        get
        {
          // Pre-order walk: each group is yielded before all of its nested groups.
          foreach (Parameter.Group oGroup in ParameterGroups)
          {
            yield return oGroup;
            foreach (Parameter.Group oIndirectGroup in oGroup.AllParameterGroups)
            {
              yield return oIndirectGroup;
            }
          }
        }
      }


      /// <summary>
      ///   Child parameters
      /// </summary>
      public
        Parameter.Parameters
      Parameters
      {
        get
        {
          return mParameters;
        }
      }


      /// <summary>
      ///   Enumerates all parameters in this ParameterHolder
      /// </summary>
      public virtual
        IEnumerable<Parameter.Base>
      AllParameters
      {
        get
        {
          // Group parameters are yielded first, then this holder's own parameters.
          foreach (Parameter.Group oGroup in ParameterGroups)
          {
            foreach(Parameter.Base oParameter in oGroup.AllParameters)
            {
              yield return oParameter;
            }
          }

          foreach (Parameter.Base oParameter in Parameters)
          {
            yield return oParameter;
          }
        }
      }


      public void Traverse(Traverser.TraversalHandler oTraversalHandler)
      {
        Traverse(new Traverser.Delegate(oTraversalHandler));
      }


      public virtual void Traverse(Traverser.Basic oTraverser)
      {
        // Child groups are visited before this holder's own parameters.
        TraverseAll(ParameterGroups, oTraverser);

        foreach (Parameter.Base oParameter in Parameters)
        {
          // A false result from Operation stops the parameter loop, but the Index reset below
          // still runs.
          if (oTraverser.Operation(oParameter) == false)
          {
            break;
          }

          ++oTraverser.Index;
        }

        // Index counts siblings at one level, so it is set back to 0 before control returns to the
        // caller.
        oTraverser.Index = 0;
      }


      protected void TraverseAll<T_ParameterHolder>(IEnumerable<T_ParameterHolder> oParameterHolderCollection,
                                                    Traverser.Basic oTraverser)
        where T_ParameterHolder : ParameterHolder
      {
        foreach (T_ParameterHolder oParameterHolder in oParameterHolderCollection)
        {
          // A false result from BeforeSubmerge skips this child entirely and does not advance
          // Index.
          if (oTraverser.BeforeSubmerge(oParameterHolder))
          {
            ++oTraverser.Depth;
            // The child's own traversal counts its siblings from 0, so the sibling position is saved
            // here, Index is set to 0 for the descent and the position is restored after it.
            ushort ui16StoredIndex = oTraverser.Index;
            oTraverser.Index = 0;
            oParameterHolder.Traverse(oTraverser);
            --oTraverser.Depth;
            oTraverser.Index = ui16StoredIndex;

            // A false result from AfterSubmerge stops the remaining siblings at this level.
            if (oTraverser.AfterSubmerge(oParameterHolder) == false)
            {
              break;
            }

            ++oTraverser.Index;
          }
        }

        oTraverser.Index = 0;
      }


      /// <summary>
      ///   Info tag
      /// </summary>
      public string
        Info
      {
        get
        {
          return mInfo;
        }
      }


      /// <summary>
      ///   Returns the information, whether the object holds groups or not
      /// </summary>
        public bool
      HasParameterGroups
      {
        get
        {
          // Only direct groups are counted; nested groups are not looked at.
          return mParameterGroups.Count != 0;
        }
      }


      /// <summary>
      ///   Returns the information, whether the object holds parameters or not
      /// </summary>
      public bool
        HasParameters
      {
        get
        {
          // Parameters in any nested group count as well, not only direct ones.
          foreach(Parameter.Group oGroup in mParameterGroups)
          {
            if(oGroup.HasParameters)
            {
              return true;
            }
          }
          return mParameters.Count != 0;
        }
      }


      /// <summary>
      ///   Indicator if parameter is public available, used by legacy code
      /// </summary>
      public virtual bool
        Legacy
      {
        get
        {
          return mLegacy;
        }
        internal set
        {
          mLegacy = value;
        }
      }
      #endregion
    }
}
