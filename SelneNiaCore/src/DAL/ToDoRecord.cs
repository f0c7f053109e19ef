/*
 * Holds one to-do entry as a plain mutable record; each private field is exposed through a get/set
 * property with no checks, so any value, including a null name or a negative id, is stored as
 * given.
 */
using System;
using System.Data.SqlClient;

namespace SelneNiaCore.DAL
{
  public class ToDoRecord
  {
    private int _id;
    private int _targetItemId;
    private DateTime _detectedOn;
    private int _problem;
    private ActionType _recommendedAction;
    /// <summary>
    /// Starts at -2000000001 rather than 0 like the other int fields, so a record whose policy id
    /// is never assigned keeps that value.
    /// </summary>
    private int _idPolicy = -2000000001;
    private string _policyName;

    public int Id
    {
      get { return this._id; }
      set { this._id = value; }
    }

    public int TargetItemId
    {
      get { return this._targetItemId; }
      set { this._targetItemId = value; }
    }

    public DateTime DetectedOn
    {
      get { return this._detectedOn; }
      set { this._detectedOn = value; }
    }

    public int Problem
    {
      get { return this._problem; }
      set { this._problem = value; }
    }

    public ActionType RecommendedAction
    {
      get { return this._recommendedAction; }
      set { this._recommendedAction = value; }
    }

    public int IdPolicy
    {
      get { return this._idPolicy; }
      set { this._idPolicy = value; }
    }

    public string PolicyName
    {
      get { return this._policyName; }
      set { this._policyName = value; }
    }
  }
}
