namespace Garrolor.Game
{
	// A unit type or a hero type; setting one of them makes it that kind.
	public struct UnitHeroTypeIdUnion
	{
		private bool _isHeroType;
		private int _typeId;

		public bool IsHeroType { get { return _isHeroType; } }

		public UnitTypeId UnitType
		{
			get { return _isHeroType ? default(UnitTypeId) : (UnitTypeId)_typeId; }
			set
			{
				_isHeroType = false;
				_typeId = (int)value;
			}
		}

		public HeroTypeId HeroType
		{
			get { return _isHeroType ? (HeroTypeId)_typeId : default(HeroTypeId); }
			set
			{
				_isHeroType = true;
				_typeId = (int)value;
			}
		}
	}
}
