/*
 * Holds a login's user ID, hashed password, store-password flag and API response.
 */
namespace RenvaRen.Data.Order
{
	class MyPageLoginInfo
	{
		public string UserID { get; set; }

		public string HashedPassword { get; set; }

		public bool StorePassword { get; set; }

		public Api.AuthResponse Response{ get; set; }
	}
}
