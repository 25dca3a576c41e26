namespace PrisaDex.TorralixGroupEditor
{
	public enum GroupType
	{
		Output,
		Receive
	}

	/// <summary>
	/// A send (Output) or receive group with its memo.
	/// </summary>
	public sealed class GroupModel : BaseModel
	{
		public GroupModel(GroupType groupType)
			: this(string.Empty, string.Empty, groupType)
		{
		}

		public GroupModel(string name, string memo, GroupType groupType)
		{
			this.Name = new ObservableValue<string>(name);
			this.Memo = new ObservableValue<string>(memo);
			this.GroupType = groupType;
		}

		public ObservableValue<string> Name { get; }

		public ObservableValue<string> Memo { get; }

		public GroupType GroupType { get; }

		public override object Clone()
		{
			return new GroupModel(this.Name.Value, this.Memo.Value, this.GroupType);
		}
	}
}
