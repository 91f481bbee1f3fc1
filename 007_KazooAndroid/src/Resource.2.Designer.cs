#pragma warning disable 1591

namespace KazooAndroid {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		public partial class Id {
			
			// aapt resource value: 0x7f080010
			public const int account = 2131230736;
			
			// aapt resource value: 0x7f080011
			public const int action0 = 2131230737;
			
			// aapt resource value: 0x7f08003c
			public const int actions = 2131230780;
			
			// aapt resource value: 0x7f080012
			public const int action_addto = 2131230738;
			
			// aapt resource value: 0x7f080013
			public const int action_bar = 2131230739;
			
			// aapt resource value: 0x7f080014
			public const int action_bar_activity_content = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int action_bar_container = 2131230741;
			
			// aapt resource value: 0x7f080016
			public const int action_bar_root = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int action_bar_spinner = 2131230743;
			
			// aapt resource value: 0x7f080018
			public const int action_bar_subtitle = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int action_bar_title = 2131230745;
			
			// aapt resource value: 0x7f08001a
			public const int action_container = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int action_context_bar = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int action_create_enhancement_ticket = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int action_create_problem_ticket = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int action_delete = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int action_delete_all = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int action_divider = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int action_favourite = 2131230753;
			
			// aapt resource value: 0x7f080022
			public const int action_image = 2131230754;
			
			// aapt resource value: 0x7f080023
			public const int action_info = 2131230755;
			
			// aapt resource value: 0x7f080024
			public const int action_logout = 2131230756;
			
			// aapt resource value: 0x7f080025
			public const int action_menu_divider = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int action_menu_presenter = 2131230758;
			
			// aapt resource value: 0x7f080027
			public const int action_mode_bar = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int action_mode_bar_stub = 2131230760;
			
			// aapt resource value: 0x7f080029
			public const int action_mode_close_button = 2131230761;
			
			// aapt resource value: 0x7f08002a
			public const int action_pin = 2131230762;
			
			// aapt resource value: 0x7f08002e
			public const int action_playlist = 2131230766;
			
			// aapt resource value: 0x7f08002b
			public const int action_play_later = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int action_play_next = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int action_play_now = 2131230765;
			
			// aapt resource value: 0x7f08002f
			public const int action_refresh = 2131230767;
			
			// aapt resource value: 0x7f080030
			public const int action_register = 2131230768;
			
			// aapt resource value: 0x7f080031
			public const int action_repeat = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int action_request_ticket = 2131230770;
			
			// aapt resource value: 0x7f080033
			public const int action_root = 2131230771;
			
			// aapt resource value: 0x7f080034
			public const int action_save = 2131230772;
			
			// aapt resource value: 0x7f080035
			public const int action_search = 2131230773;
			
			// aapt resource value: 0x7f080036
			public const int action_shuffle = 2131230774;
			
			// aapt resource value: 0x7f080037
			public const int action_standby_all = 2131230775;
			
			// aapt resource value: 0x7f080038
			public const int action_submit_ticket = 2131230776;
			
			// aapt resource value: 0x7f080039
			public const int action_submit_ticket_finished = 2131230777;
			
			// aapt resource value: 0x7f08003a
			public const int action_text = 2131230778;
			
			// aapt resource value: 0x7f08003b
			public const int action_unfavourite = 2131230779;
			
			// aapt resource value: 0x7f08003d
			public const int activity_chooser_view_content = 2131230781;
			
			// aapt resource value: 0x7f08003e
			public const int add = 2131230782;
			
			// aapt resource value: 0x7f08003f
			public const int album = 2131230783;
			
			// aapt resource value: 0x7f080040
			public const int alertTitle = 2131230784;
			
			// aapt resource value: 0x7f080041
			public const int all = 2131230785;
			
			// aapt resource value: 0x7f080000
			public const int ALT = 2131230720;
			
			// aapt resource value: 0x7f080042
			public const int always = 2131230786;
			
			// aapt resource value: 0x7f080001
			public const int Anchor = 2131230721;
			
			// aapt resource value: 0x7f080043
			public const int androidversion = 2131230787;
			
			// aapt resource value: 0x7f080044
			public const int applicationversion = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int artist = 2131230789;
			
			// aapt resource value: 0x7f080046
			public const int artwork = 2131230790;
			
			// aapt resource value: 0x7f080047
			public const int assignPinItemArtwork = 2131230791;
			
			// aapt resource value: 0x7f080048
			public const int assignPinItemArtworkContainer = 2131230792;
			
			// aapt resource value: 0x7f080049
			public const int assignPinPlaceholderItemArtwork = 2131230793;
			
			// aapt resource value: 0x7f08004a
			public const int assignPinUnsetDescription = 2131230794;
			
			// aapt resource value: 0x7f08004b
			public const int async = 2131230795;
			
			// aapt resource value: 0x7f08004c
			public const int auto = 2131230796;
			
			// aapt resource value: 0x7f08004d
			public const int barrier = 2131230797;
			
			// aapt resource value: 0x7f08004e
			public const int beginning = 2131230798;
			
			// aapt resource value: 0x7f08004f
			public const int blocking = 2131230799;
			
			// aapt resource value: 0x7f080050
			public const int border = 2131230800;
			
			// aapt resource value: 0x7f080051
			public const int bottom = 2131230801;
			
			// aapt resource value: 0x7f080052
			public const int btn_spotify_get = 2131230802;
			
			// aapt resource value: 0x7f080053
			public const int btn_spotify_learn_more = 2131230803;
			
			// aapt resource value: 0x7f080054
			public const int btn_spotify_learn_open = 2131230804;
			
			// aapt resource value: 0x7f080055
			public const int bullet = 2131230805;
			
			// aapt resource value: 0x7f080056
			public const int busy_text = 2131230806;
			
			// aapt resource value: 0x7f080057
			public const int buttonPanel = 2131230807;
			
			// aapt resource value: 0x7f080058
			public const int buttonscontainer = 2131230808;
			
			// aapt resource value: 0x7f080059
			public const int cancel = 2131230809;
			
			// aapt resource value: 0x7f08005a
			public const int cancel_action = 2131230810;
			
			// aapt resource value: 0x7f08005b
			public const int center = 2131230811;
			
			// aapt resource value: 0x7f080003
			public const int Center = 2131230723;
			
			// aapt resource value: 0x7f08005c
			public const int center_horizontal = 2131230812;
			
			// aapt resource value: 0x7f08005d
			public const int center_vertical = 2131230813;
			
			// aapt resource value: 0x7f08005e
			public const int chains = 2131230814;
			
			// aapt resource value: 0x7f08005f
			public const int checkbox = 2131230815;
			
			// aapt resource value: 0x7f080060
			public const int chevron = 2131230816;
			
			// aapt resource value: 0x7f080061
			public const int chronometer = 2131230817;
			
			// aapt resource value: 0x7f080062
			public const int clip_horizontal = 2131230818;
			
			// aapt resource value: 0x7f080063
			public const int clip_vertical = 2131230819;
			
			// aapt resource value: 0x7f080064
			public const int close = 2131230820;
			
			// aapt resource value: 0x7f080065
			public const int collapseActionView = 2131230821;
			
			// aapt resource value: 0x7f080066
			public const int container = 2131230822;
			
			// aapt resource value: 0x7f080067
			public const int contentPanel = 2131230823;
			
			// aapt resource value: 0x7f080068
			public const int content_frame = 2131230824;
			
			// aapt resource value: 0x7f080069
			public const int coordinator = 2131230825;
			
			// aapt resource value: 0x7f08006a
			public const int create_ticket_comments = 2131230826;
			
			// aapt resource value: 0x7f08006b
			public const int create_ticket_email = 2131230827;
			
			// aapt resource value: 0x7f08006c
			public const int create_ticket_error_label = 2131230828;
			
			// aapt resource value: 0x7f08006d
			public const int create_ticket_forename = 2131230829;
			
			// aapt resource value: 0x7f08006e
			public const int create_ticket_summary_label = 2131230830;
			
			// aapt resource value: 0x7f08006f
			public const int create_ticket_surname = 2131230831;
			
			// aapt resource value: 0x7f080002
			public const int CTRL = 2131230722;
			
			// aapt resource value: 0x7f080070
			public const int custom = 2131230832;
			
			// aapt resource value: 0x7f080071
			public const int customPanel = 2131230833;
			
			// aapt resource value: 0x7f080073
			public const int decorators = 2131230835;
			
			// aapt resource value: 0x7f080072
			public const int decor_content_parent = 2131230834;
			
			// aapt resource value: 0x7f080074
			public const int default_activity_button = 2131230836;
			
			// aapt resource value: 0x7f080075
			public const int design_bottom_sheet = 2131230837;
			
			// aapt resource value: 0x7f080076
			public const int design_menu_item_action_area = 2131230838;
			
			// aapt resource value: 0x7f080077
			public const int design_menu_item_action_area_stub = 2131230839;
			
			// aapt resource value: 0x7f080078
			public const int design_menu_item_text = 2131230840;
			
			// aapt resource value: 0x7f080079
			public const int design_navigation_view = 2131230841;
			
			// aapt resource value: 0x7f08007a
			public const int device_pins_gridview = 2131230842;
			
			// aapt resource value: 0x7f08007c
			public const int device_updates_description = 2131230844;
			
			// aapt resource value: 0x7f08007b
			public const int device_update_list = 2131230843;
			
			// aapt resource value: 0x7f08007d
			public const int dimensions = 2131230845;
			
			// aapt resource value: 0x7f08007e
			public const int direct = 2131230846;
			
			// aapt resource value: 0x7f080080
			public const int disabled_text = 2131230848;
			
			// aapt resource value: 0x7f08007f
			public const int disableHome = 2131230847;
			
			// aapt resource value: 0x7f080081
			public const int download = 2131230849;
			
			// aapt resource value: 0x7f080086
			public const int draweritem_text1 = 2131230854;
			
			// aapt resource value: 0x7f080082
			public const int drawerListItemIcon = 2131230850;
			
			// aapt resource value: 0x7f080083
			public const int drawerListItemText = 2131230851;
			
			// aapt resource value: 0x7f080084
			public const int drawerListItemText2 = 2131230852;
			
			// aapt resource value: 0x7f080085
			public const int drawer_layout = 2131230853;
			
			// aapt resource value: 0x7f08008d
			public const int editmode = 2131230861;
			
			// aapt resource value: 0x7f08008e
			public const int editpinindex = 2131230862;
			
			// aapt resource value: 0x7f080087
			public const int editPinItemArtwork = 2131230855;
			
			// aapt resource value: 0x7f080088
			public const int editPinItemArtworkContainer = 2131230856;
			
			// aapt resource value: 0x7f080089
			public const int editPinPlaceholderItemArtwork = 2131230857;
			
			// aapt resource value: 0x7f08008a
			public const int editPinUnsetDescription = 2131230858;
			
			// aapt resource value: 0x7f08008b
			public const int edit_pins_listview = 2131230859;
			
			// aapt resource value: 0x7f08008c
			public const int edit_query = 2131230860;
			
			// aapt resource value: 0x7f08008f
			public const int end = 2131230863;
			
			// aapt resource value: 0x7f080090
			public const int end_padder = 2131230864;
			
			// aapt resource value: 0x7f080091
			public const int enterAlways = 2131230865;
			
			// aapt resource value: 0x7f080092
			public const int enterAlwaysCollapsed = 2131230866;
			
			// aapt resource value: 0x7f080093
			public const int error_header = 2131230867;
			
			// aapt resource value: 0x7f080094
			public const int exakt_update_list = 2131230868;
			
			// aapt resource value: 0x7f080095
			public const int exitUntilCollapsed = 2131230869;
			
			// aapt resource value: 0x7f080096
			public const int expand = 2131230870;
			
			// aapt resource value: 0x7f080098
			public const int expanded_menu = 2131230872;
			
			// aapt resource value: 0x7f080097
			public const int expand_activities_button = 2131230871;
			
			// aapt resource value: 0x7f080099
			public const int fatHeader = 2131230873;
			
			// aapt resource value: 0x7f08009a
			public const int feedoverride = 2131230874;
			
			// aapt resource value: 0x7f08009b
			public const int fill = 2131230875;
			
			// aapt resource value: 0x7f08009c
			public const int fill_horizontal = 2131230876;
			
			// aapt resource value: 0x7f08009d
			public const int fill_vertical = 2131230877;
			
			// aapt resource value: 0x7f08009e
			public const int @fixed = 2131230878;
			
			// aapt resource value: 0x7f08009f
			public const int footer_layout = 2131230879;
			
			// aapt resource value: 0x7f0800a0
			public const int forever = 2131230880;
			
			// aapt resource value: 0x7f080004
			public const int FUNCTION = 2131230724;
			
			// aapt resource value: 0x7f0800a1
			public const int ghost_view = 2131230881;
			
			// aapt resource value: 0x7f0800a2
			public const int gone = 2131230882;
			
			// aapt resource value: 0x7f0800a3
			public const int grid_view = 2131230883;
			
			// aapt resource value: 0x7f0800a5
			public const int groups = 2131230885;
			
			// aapt resource value: 0x7f0800a4
			public const int group_subheader = 2131230884;
			
			// aapt resource value: 0x7f080005
			public const int Handle = 2131230725;
			
			// aapt resource value: 0x7f0800a6
			public const int handleContainer = 2131230886;
			
			// aapt resource value: 0x7f0800a8
			public const int helplink = 2131230888;
			
			// aapt resource value: 0x7f0800a7
			public const int help_text_container = 2131230887;
			
			// aapt resource value: 0x7f0800a9
			public const int hint = 2131230889;
			
			// aapt resource value: 0x7f0800aa
			public const int home = 2131230890;
			
			// aapt resource value: 0x7f0800ab
			public const int homeAsUp = 2131230891;
			
			// aapt resource value: 0x7f0800ac
			public const int icon = 2131230892;
			
			// aapt resource value: 0x7f0800ad
			public const int icon_group = 2131230893;
			
			// aapt resource value: 0x7f0800ae
			public const int ifRoom = 2131230894;
			
			// aapt resource value: 0x7f0800af
			public const int image = 2131230895;
			
			// aapt resource value: 0x7f0800b0
			public const int index = 2131230896;
			
			// aapt resource value: 0x7f0800b1
			public const int info = 2131230897;
			
			// aapt resource value: 0x7f0800b2
			public const int invisible = 2131230898;
			
			// aapt resource value: 0x7f0800b3
			public const int italic = 2131230899;
			
			// aapt resource value: 0x7f0800b4
			public const int item_touch_helper_previous_elevation = 2131230900;
			
			// aapt resource value: 0x7f0800b5
			public const int justlisten = 2131230901;
			
			// aapt resource value: 0x7f0800b6
			public const int label_request_ticket = 2131230902;
			
			// aapt resource value: 0x7f0800b7
			public const int label_request_ticket_not_available = 2131230903;
			
			// aapt resource value: 0x7f0800b8
			public const int largeLabel = 2131230904;
			
			// aapt resource value: 0x7f0800b9
			public const int layout = 2131230905;
			
			// aapt resource value: 0x7f0800ba
			public const int left = 2131230906;
			
			// aapt resource value: 0x7f0800bb
			public const int left_drawer = 2131230907;
			
			// aapt resource value: 0x7f0800bc
			public const int left_drawer_container = 2131230908;
			
			// aapt resource value: 0x7f0800bd
			public const int left_frame = 2131230909;
			
			// aapt resource value: 0x7f0800be
			public const int legacy_devices = 2131230910;
			
			// aapt resource value: 0x7f0800bf
			public const int line1 = 2131230911;
			
			// aapt resource value: 0x7f0800c0
			public const int line3 = 2131230912;
			
			// aapt resource value: 0x7f0800c1
			public const int link = 2131230913;
			
			// aapt resource value: 0x7f0800c2
			public const int listMode = 2131230914;
			
			// aapt resource value: 0x7f0800c3
			public const int list_item = 2131230915;
			
			// aapt resource value: 0x7f0800c4
			public const int list_view = 2131230916;
			
			// aapt resource value: 0x7f0800c5
			public const int login_header = 2131230917;
			
			// aapt resource value: 0x7f0800c6
			public const int login_oauth_header = 2131230918;
			
			// aapt resource value: 0x7f0800c7
			public const int login_upgrade_prompt = 2131230919;
			
			// aapt resource value: 0x7f0800c8
			public const int logo = 2131230920;
			
			// aapt resource value: 0x7f0800c9
			public const int logout = 2131230921;
			
			// aapt resource value: 0x7f0800ca
			public const int main_content = 2131230922;
			
			// aapt resource value: 0x7f0800cb
			public const int masked = 2131230923;
			
			// aapt resource value: 0x7f0800cc
			public const int media_actions = 2131230924;
			
			// aapt resource value: 0x7f0800cd
			public const int message = 2131230925;
			
			// aapt resource value: 0x7f080006
			public const int META = 2131230726;
			
			// aapt resource value: 0x7f0800ce
			public const int middle = 2131230926;
			
			// aapt resource value: 0x7f0800cf
			public const int mini = 2131230927;
			
			// aapt resource value: 0x7f080007
			public const int MinusButton = 2131230727;
			
			// aapt resource value: 0x7f0800d0
			public const int more = 2131230928;
			
			// aapt resource value: 0x7f0800d1
			public const int multiply = 2131230929;
			
			// aapt resource value: 0x7f0800d2
			public const int multiroom = 2131230930;
			
			// aapt resource value: 0x7f080008
			public const int MvvmCrossTagId = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int MvxBindingTagUnique = 2131230729;
			
			// aapt resource value: 0x7f0800d3
			public const int mymusic_frame = 2131230931;
			
			// aapt resource value: 0x7f0800d4
			public const int navigation_header_container = 2131230932;
			
			// aapt resource value: 0x7f0800d5
			public const int never = 2131230933;
			
			// aapt resource value: 0x7f0800d6
			public const int newsitem_available = 2131230934;
			
			// aapt resource value: 0x7f0800d9
			public const int none = 2131230937;
			
			// aapt resource value: 0x7f0800da
			public const int normal = 2131230938;
			
			// aapt resource value: 0x7f0800db
			public const int notification_background = 2131230939;
			
			// aapt resource value: 0x7f0800dc
			public const int notification_main_column = 2131230940;
			
			// aapt resource value: 0x7f0800dd
			public const int notification_main_column_container = 2131230941;
			
			// aapt resource value: 0x7f0800de
			public const int now_playing_footer_frame = 2131230942;
			
			// aapt resource value: 0x7f0800df
			public const int now_playing_frame = 2131230943;
			
			// aapt resource value: 0x7f0800d7
			public const int no_tiles_progress = 2131230935;
			
			// aapt resource value: 0x7f0800d8
			public const int no_updates_found = 2131230936;
			
			// aapt resource value: 0x7f0800e0
			public const int oauthedit = 2131230944;
			
			// aapt resource value: 0x7f0800e1
			public const int packed = 2131230945;
			
			// aapt resource value: 0x7f0800e2
			public const int parallax = 2131230946;
			
			// aapt resource value: 0x7f0800e3
			public const int parent = 2131230947;
			
			// aapt resource value: 0x7f0800e4
			public const int parentPanel = 2131230948;
			
			// aapt resource value: 0x7f0800e5
			public const int parent_matrix = 2131230949;
			
			// aapt resource value: 0x7f0800e6
			public const int password = 2131230950;
			
			// aapt resource value: 0x7f0800e7
			public const int percent = 2131230951;
			
			// aapt resource value: 0x7f0800e8
			public const int pin = 2131230952;
			
			// aapt resource value: 0x7f0800e9
			public const int pinHeaderNotch = 2131230953;
			
			// aapt resource value: 0x7f0800ea
			public const int pinsShuffleIndicator = 2131230954;
			
			// aapt resource value: 0x7f0800eb
			public const int playing = 2131230955;
			
			// aapt resource value: 0x7f0800ec
			public const int playlistDraggableListView = 2131230956;
			
			// aapt resource value: 0x7f0800ed
			public const int playlistName = 2131230957;
			
			// aapt resource value: 0x7f0800ee
			public const int playlistNameInput = 2131230958;
			
			// aapt resource value: 0x7f0800ef
			public const int playlistSaveContainer = 2131230959;
			
			// aapt resource value: 0x7f08000a
			public const int PlusButton = 2131230730;
			
			// aapt resource value: 0x7f0800f0
			public const int point = 2131230960;
			
			// aapt resource value: 0x7f0800f1
			public const int progress = 2131230961;
			
			// aapt resource value: 0x7f08000b
			public const int ProgressBar = 2131230731;
			
			// aapt resource value: 0x7f0800f2
			public const int progress_circular = 2131230962;
			
			// aapt resource value: 0x7f0800f3
			public const int progress_horizontal = 2131230963;
			
			// aapt resource value: 0x7f0800f4
			public const int quality = 2131230964;
			
			// aapt resource value: 0x7f0800f5
			public const int radio = 2131230965;
			
			// aapt resource value: 0x7f0800f6
			public const int radio_header = 2131230966;
			
			// aapt resource value: 0x7f0800f7
			public const int regroup1 = 2131230967;
			
			// aapt resource value: 0x7f0800f8
			public const int request_ticket_content_frame = 2131230968;
			
			// aapt resource value: 0x7f0800f9
			public const int right = 2131230969;
			
			// aapt resource value: 0x7f0800fa
			public const int right_frame = 2131230970;
			
			// aapt resource value: 0x7f0800fb
			public const int right_icon = 2131230971;
			
			// aapt resource value: 0x7f0800fc
			public const int right_side = 2131230972;
			
			// aapt resource value: 0x7f0800fd
			public const int room_list = 2131230973;
			
			// aapt resource value: 0x7f08000c
			public const int RotaryControl = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int RotaryLabel = 2131230733;
			
			// aapt resource value: 0x7f0800fe
			public const int save_image_matrix = 2131230974;
			
			// aapt resource value: 0x7f0800ff
			public const int save_non_transition_alpha = 2131230975;
			
			// aapt resource value: 0x7f080100
			public const int save_scale_type = 2131230976;
			
			// aapt resource value: 0x7f080101
			public const int screen = 2131230977;
			
			// aapt resource value: 0x7f080102
			public const int scroll = 2131230978;
			
			// aapt resource value: 0x7f080106
			public const int scrollable = 2131230982;
			
			// aapt resource value: 0x7f080103
			public const int scrollIndicatorDown = 2131230979;
			
			// aapt resource value: 0x7f080104
			public const int scrollIndicatorUp = 2131230980;
			
			// aapt resource value: 0x7f080105
			public const int scrollView = 2131230981;
			
			// aapt resource value: 0x7f080107
			public const int search_badge = 2131230983;
			
			// aapt resource value: 0x7f080108
			public const int search_bar = 2131230984;
			
			// aapt resource value: 0x7f080109
			public const int search_button = 2131230985;
			
			// aapt resource value: 0x7f08010a
			public const int search_close_btn = 2131230986;
			
			// aapt resource value: 0x7f08010c
			public const int search_edittext = 2131230988;
			
			// aapt resource value: 0x7f08010b
			public const int search_edit_frame = 2131230987;
			
			// aapt resource value: 0x7f08010d
			public const int search_frame = 2131230989;
			
			// aapt resource value: 0x7f08010e
			public const int search_go_btn = 2131230990;
			
			// aapt resource value: 0x7f08010f
			public const int search_loading_progress = 2131230991;
			
			// aapt resource value: 0x7f080110
			public const int search_mag_icon = 2131230992;
			
			// aapt resource value: 0x7f080111
			public const int search_plate = 2131230993;
			
			// aapt resource value: 0x7f080112
			public const int search_src_text = 2131230994;
			
			// aapt resource value: 0x7f080113
			public const int search_voice_btn = 2131230995;
			
			// aapt resource value: 0x7f080114
			public const int seekbar = 2131230996;
			
			// aapt resource value: 0x7f080115
			public const int seekbarhint = 2131230997;
			
			// aapt resource value: 0x7f080117
			public const int selectedItemToPinTitle = 2131230999;
			
			// aapt resource value: 0x7f080118
			public const int selectpinindex = 2131231000;
			
			// aapt resource value: 0x7f080116
			public const int select_dialog_listview = 2131230998;
			
			// aapt resource value: 0x7f080119
			public const int sendanonymousstatistics = 2131231001;
			
			// aapt resource value: 0x7f08011a
			public const int sendcrashreports = 2131231002;
			
			// aapt resource value: 0x7f08011b
			public const int settings = 2131231003;
			
			// aapt resource value: 0x7f08000e
			public const int SHIFT = 2131230734;
			
			// aapt resource value: 0x7f08011c
			public const int shortcut = 2131231004;
			
			// aapt resource value: 0x7f08011d
			public const int showCustom = 2131231005;
			
			// aapt resource value: 0x7f08011e
			public const int showHome = 2131231006;
			
			// aapt resource value: 0x7f08011f
			public const int showTitle = 2131231007;
			
			// aapt resource value: 0x7f080120
			public const int shuffleContent = 2131231008;
			
			// aapt resource value: 0x7f080121
			public const int shuffleToggle = 2131231009;
			
			// aapt resource value: 0x7f080122
			public const int smallLabel = 2131231010;
			
			// aapt resource value: 0x7f080123
			public const int snackbar_action = 2131231011;
			
			// aapt resource value: 0x7f080124
			public const int snackbar_text = 2131231012;
			
			// aapt resource value: 0x7f080125
			public const int snap = 2131231013;
			
			// aapt resource value: 0x7f080126
			public const int spacer = 2131231014;
			
			// aapt resource value: 0x7f080127
			public const int spinner_container = 2131231015;
			
			// aapt resource value: 0x7f080128
			public const int splashicon = 2131231016;
			
			// aapt resource value: 0x7f080129
			public const int split_action_bar = 2131231017;
			
			// aapt resource value: 0x7f08012a
			public const int spread = 2131231018;
			
			// aapt resource value: 0x7f08012b
			public const int spread_inside = 2131231019;
			
			// aapt resource value: 0x7f08012c
			public const int src_atop = 2131231020;
			
			// aapt resource value: 0x7f08012d
			public const int src_in = 2131231021;
			
			// aapt resource value: 0x7f08012e
			public const int src_over = 2131231022;
			
			// aapt resource value: 0x7f08012f
			public const int standard = 2131231023;
			
			// aapt resource value: 0x7f080130
			public const int start = 2131231024;
			
			// aapt resource value: 0x7f080131
			public const int state = 2131231025;
			
			// aapt resource value: 0x7f080132
			public const int status_bar_latest_event_content = 2131231026;
			
			// aapt resource value: 0x7f080133
			public const int stdby1 = 2131231027;
			
			// aapt resource value: 0x7f080134
			public const int submenuarrow = 2131231028;
			
			// aapt resource value: 0x7f080135
			public const int submit_area = 2131231029;
			
			// aapt resource value: 0x7f080136
			public const int subtitle = 2131231030;
			
			// aapt resource value: 0x7f08000f
			public const int SYM = 2131230735;
			
			// aapt resource value: 0x7f080137
			public const int tabMode = 2131231031;
			
			// aapt resource value: 0x7f080139
			public const int tabs_tablist = 2131231033;
			
			// aapt resource value: 0x7f08013a
			public const int tabs_viewpager = 2131231034;
			
			// aapt resource value: 0x7f080138
			public const int tab_content = 2131231032;
			
			// aapt resource value: 0x7f08013b
			public const int tag_transition_group = 2131231035;
			
			// aapt resource value: 0x7f08013c
			public const int text = 2131231036;
			
			// aapt resource value: 0x7f08013d
			public const int text1 = 2131231037;
			
			// aapt resource value: 0x7f08013e
			public const int text2 = 2131231038;
			
			// aapt resource value: 0x7f080143
			public const int textinput_counter = 2131231043;
			
			// aapt resource value: 0x7f080144
			public const int textinput_error = 2131231044;
			
			// aapt resource value: 0x7f08013f
			public const int textSpacerNoButtons = 2131231039;
			
			// aapt resource value: 0x7f080140
			public const int textSpacerNoTitle = 2131231040;
			
			// aapt resource value: 0x7f080141
			public const int textView1 = 2131231041;
			
			// aapt resource value: 0x7f080142
			public const int text_input_password_toggle = 2131231042;
			
			// aapt resource value: 0x7f080145
			public const int ticket_created = 2131231045;
			
			// aapt resource value: 0x7f080146
			public const int time = 2131231046;
			
			// aapt resource value: 0x7f080147
			public const int title = 2131231047;
			
			// aapt resource value: 0x7f080148
			public const int titleDividerNoCustom = 2131231048;
			
			// aapt resource value: 0x7f080149
			public const int title_template = 2131231049;
			
			// aapt resource value: 0x7f08014a
			public const int toast_layout_root = 2131231050;
			
			// aapt resource value: 0x7f08014b
			public const int toggle = 2131231051;
			
			// aapt resource value: 0x7f08014c
			public const int toolbar = 2131231052;
			
			// aapt resource value: 0x7f08014d
			public const int top = 2131231053;
			
			// aapt resource value: 0x7f08014e
			public const int topPanel = 2131231054;
			
			// aapt resource value: 0x7f08014f
			public const int touch_outside = 2131231055;
			
			// aapt resource value: 0x7f080150
			public const int track = 2131231056;
			
			// aapt resource value: 0x7f080151
			public const int track_list = 2131231057;
			
			// aapt resource value: 0x7f080152
			public const int transition_current_scene = 2131231058;
			
			// aapt resource value: 0x7f080153
			public const int transition_layout_save = 2131231059;
			
			// aapt resource value: 0x7f080154
			public const int transition_position = 2131231060;
			
			// aapt resource value: 0x7f080155
			public const int transition_scene_layoutid_cache = 2131231061;
			
			// aapt resource value: 0x7f080156
			public const int transition_transform = 2131231062;
			
			// aapt resource value: 0x7f080157
			public const int transport_controls_frame = 2131231063;
			
			// aapt resource value: 0x7f080158
			public const int uniform = 2131231064;
			
			// aapt resource value: 0x7f080159
			public const int unsupported_text = 2131231065;
			
			// aapt resource value: 0x7f08015a
			public const int up = 2131231066;
			
			// aapt resource value: 0x7f08015b
			public const int update_all_devices = 2131231067;
			
			// aapt resource value: 0x7f08015c
			public const int update_available = 2131231068;
			
			// aapt resource value: 0x7f08015d
			public const int update_changes_text = 2131231069;
			
			// aapt resource value: 0x7f08015e
			public const int update_text = 2131231070;
			
			// aapt resource value: 0x7f08015f
			public const int useLogo = 2131231071;
			
			// aapt resource value: 0x7f080160
			public const int verboselogging = 2131231072;
			
			// aapt resource value: 0x7f080161
			public const int view_offset_helper = 2131231073;
			
			// aapt resource value: 0x7f080162
			public const int visible = 2131231074;
			
			// aapt resource value: 0x7f080163
			public const int volume = 2131231075;
			
			// aapt resource value: 0x7f080165
			public const int volumelayout = 2131231077;
			
			// aapt resource value: 0x7f080164
			public const int volume_control_frame = 2131231076;
			
			// aapt resource value: 0x7f080166
			public const int webview = 2131231078;
			
			// aapt resource value: 0x7f080167
			public const int withText = 2131231079;
			
			// aapt resource value: 0x7f080168
			public const int wrap = 2131231080;
			
			// aapt resource value: 0x7f080169
			public const int wrap_content = 2131231081;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Integer {
			
			// aapt resource value: 0x7f090001
			public const int abc_config_activityDefaultDur = 2131296257;
			
			// aapt resource value: 0x7f090002
			public const int abc_config_activityShortDur = 2131296258;
			
			// aapt resource value: 0x7f090003
			public const int app_bar_elevation_anim_duration = 2131296259;
			
			// aapt resource value: 0x7f090004
			public const int bottom_sheet_slide_duration = 2131296260;
			
			// aapt resource value: 0x7f090005
			public const int cancel_button_image_alpha = 2131296261;
			
			// aapt resource value: 0x7f090006
			public const int config_tooltipAnimTime = 2131296262;
			
			// aapt resource value: 0x7f090007
			public const int design_snackbar_text_max_lines = 2131296263;
			
			// aapt resource value: 0x7f090008
			public const int hide_password_duration = 2131296264;
			
			// aapt resource value: 0x7f090000
			public const int MultiroomStaggeredColumns = 2131296256;
			
			// aapt resource value: 0x7f090009
			public const int show_password_duration = 2131296265;
			
			// aapt resource value: 0x7f09000a
			public const int status_bar_notification_info_maxnum = 2131296266;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0a0000
			public const int abc_action_bar_title_item = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int abc_action_bar_up_container = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int abc_action_menu_item_layout = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public const int abc_action_menu_layout = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public const int abc_action_mode_bar = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public const int abc_action_mode_close_item_material = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int abc_activity_chooser_view = 2131361798;
			
			// aapt resource value: 0x7f0a0007
			public const int abc_activity_chooser_view_list_item = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public const int abc_alert_dialog_button_bar_material = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public const int abc_alert_dialog_material = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public const int abc_alert_dialog_title_material = 2131361802;
			
			// aapt resource value: 0x7f0a000b
			public const int abc_dialog_title_material = 2131361803;
			
			// aapt resource value: 0x7f0a000c
			public const int abc_expanded_menu_layout = 2131361804;
			
			// aapt resource value: 0x7f0a000d
			public const int abc_list_menu_item_checkbox = 2131361805;
			
			// aapt resource value: 0x7f0a000e
			public const int abc_list_menu_item_icon = 2131361806;
			
			// aapt resource value: 0x7f0a000f
			public const int abc_list_menu_item_layout = 2131361807;
			
			// aapt resource value: 0x7f0a0010
			public const int abc_list_menu_item_radio = 2131361808;
			
			// aapt resource value: 0x7f0a0011
			public const int abc_popup_menu_header_item_layout = 2131361809;
			
			// aapt resource value: 0x7f0a0012
			public const int abc_popup_menu_item_layout = 2131361810;
			
			// aapt resource value: 0x7f0a0013
			public const int abc_screen_content_include = 2131361811;
			
			// aapt resource value: 0x7f0a0014
			public const int abc_screen_simple = 2131361812;
			
			// aapt resource value: 0x7f0a0015
			public const int abc_screen_simple_overlay_action_mode = 2131361813;
			
			// aapt resource value: 0x7f0a0016
			public const int abc_screen_toolbar = 2131361814;
			
			// aapt resource value: 0x7f0a0017
			public const int abc_search_dropdown_item_icons_2line = 2131361815;
			
			// aapt resource value: 0x7f0a0018
			public const int abc_search_view = 2131361816;
			
			// aapt resource value: 0x7f0a0019
			public const int abc_select_dialog_material = 2131361817;
			
			// aapt resource value: 0x7f0a001a
			public const int AddTo = 2131361818;
			
			// aapt resource value: 0x7f0a001b
			public const int AddToListItem = 2131361819;
			
			// aapt resource value: 0x7f0a001c
			public const int Blank = 2131361820;
			
			// aapt resource value: 0x7f0a001d
			public const int BrowseTypeViewSpinner = 2131361821;
			
			// aapt resource value: 0x7f0a001e
			public const int BrowseTypeViewSpinnerItem = 2131361822;
			
			// aapt resource value: 0x7f0a001f
			public const int BulletListItem = 2131361823;
			
			// aapt resource value: 0x7f0a0020
			public const int Busy = 2131361824;
			
			// aapt resource value: 0x7f0a0021
			public const int CloudAssociationListItem = 2131361825;
			
			// aapt resource value: 0x7f0a0022
			public const int ContainerInformation = 2131361826;
			
			// aapt resource value: 0x7f0a0023
			public const int DatumGridMediaDatum = 2131361827;
			
			// aapt resource value: 0x7f0a0024
			public const int DatumGridMediaPreset = 2131361828;
			
			// aapt resource value: 0x7f0a0025
			public const int DatumGridMediaPresetInput = 2131361829;
			
			// aapt resource value: 0x7f0a0026
			public const int DatumGridMediaPresetItem = 2131361830;
			
			// aapt resource value: 0x7f0a0027
			public const int DatumListMediaDatum = 2131361831;
			
			// aapt resource value: 0x7f0a0028
			public const int DatumPlaylistsListMediaDatum = 2131361832;
			
			// aapt resource value: 0x7f0a0029
			public const int DatumTrackListMediaDatum = 2131361833;
			
			// aapt resource value: 0x7f0a002a
			public const int design_bottom_navigation_item = 2131361834;
			
			// aapt resource value: 0x7f0a002b
			public const int design_bottom_sheet_dialog = 2131361835;
			
			// aapt resource value: 0x7f0a002c
			public const int design_layout_snackbar = 2131361836;
			
			// aapt resource value: 0x7f0a002d
			public const int design_layout_snackbar_include = 2131361837;
			
			// aapt resource value: 0x7f0a002e
			public const int design_layout_tab_icon = 2131361838;
			
			// aapt resource value: 0x7f0a002f
			public const int design_layout_tab_text = 2131361839;
			
			// aapt resource value: 0x7f0a0030
			public const int design_menu_item_action_area = 2131361840;
			
			// aapt resource value: 0x7f0a0031
			public const int design_navigation_item = 2131361841;
			
			// aapt resource value: 0x7f0a0032
			public const int design_navigation_item_header = 2131361842;
			
			// aapt resource value: 0x7f0a0033
			public const int design_navigation_item_separator = 2131361843;
			
			// aapt resource value: 0x7f0a0034
			public const int design_navigation_item_subheader = 2131361844;
			
			// aapt resource value: 0x7f0a0035
			public const int design_navigation_menu = 2131361845;
			
			// aapt resource value: 0x7f0a0036
			public const int design_navigation_menu_item = 2131361846;
			
			// aapt resource value: 0x7f0a0037
			public const int design_text_input_password_icon = 2131361847;
			
			// aapt resource value: 0x7f0a0038
			public const int DetailsKeyValuePair = 2131361848;
			
			// aapt resource value: 0x7f0a0039
			public const int DeviceUpdateListItem = 2131361849;
			
			// aapt resource value: 0x7f0a003a
			public const int DeviceUpdateTab = 2131361850;
			
			// aapt resource value: 0x7f0a003b
			public const int Disabled = 2131361851;
			
			// aapt resource value: 0x7f0a003c
			public const int DrawerGridListItem = 2131361852;
			
			// aapt resource value: 0x7f0a003d
			public const int DrawerGridPresetItem = 2131361853;
			
			// aapt resource value: 0x7f0a003e
			public const int DrawerListItem = 2131361854;
			
			// aapt resource value: 0x7f0a003f
			public const int DrawerPresetItem = 2131361855;
			
			// aapt resource value: 0x7f0a0040
			public const int EditPlaylist = 2131361856;
			
			// aapt resource value: 0x7f0a0041
			public const int Error = 2131361857;
			
			// aapt resource value: 0x7f0a0042
			public const int ExaktUpdateListItem = 2131361858;
			
			// aapt resource value: 0x7f0a0043
			public const int Group = 2131361859;
			
			// aapt resource value: 0x7f0a0044
			public const int GroupListItem = 2131361860;
			
			// aapt resource value: 0x7f0a0045
			public const int Inputs = 2131361861;
			
			// aapt resource value: 0x7f0a0046
			public const int Login = 2131361862;
			
			// aapt resource value: 0x7f0a0047
			public const int Main = 2131361863;
			
			// aapt resource value: 0x7f0a0048
			public const int MainWithTileDrawer = 2131361864;
			
			// aapt resource value: 0x7f0a0049
			public const int MediaEndpointError = 2131361865;
			
			// aapt resource value: 0x7f0a004a
			public const int MediaEndpointItem = 2131361866;
			
			// aapt resource value: 0x7f0a004b
			public const int MediaEndpointsListItem = 2131361867;
			
			// aapt resource value: 0x7f0a004c
			public const int MediaEndpointSpinnerItem = 2131361868;
			
			// aapt resource value: 0x7f0a004d
			public const int MyMusic = 2131361869;
			
			// aapt resource value: 0x7f0a004e
			public const int MyMusicAlbum = 2131361870;
			
			// aapt resource value: 0x7f0a004f
			public const int MyMusicAlbumHeader = 2131361871;
			
			// aapt resource value: 0x7f0a0050
			public const int MyMusicArtwork = 2131361872;
			
			// aapt resource value: 0x7f0a0051
			public const int MyMusicArtworkHeader = 2131361873;
			
			// aapt resource value: 0x7f0a0052
			public const int MyMusicBiography = 2131361874;
			
			// aapt resource value: 0x7f0a0053
			public const int MyMusicBiographyHeader = 2131361875;
			
			// aapt resource value: 0x7f0a0054
			public const int MyMusicBiographyList = 2131361876;
			
			// aapt resource value: 0x7f0a0055
			public const int MyMusicGrid = 2131361877;
			
			// aapt resource value: 0x7f0a0056
			public const int MyMusicHeader = 2131361878;
			
			// aapt resource value: 0x7f0a0057
			public const int MyMusicList = 2131361879;
			
			// aapt resource value: 0x7f0a0058
			public const int MyMusicSimpleArtworkHeader = 2131361880;
			
			// aapt resource value: 0x7f0a0059
			public const int MyMusicTabbed = 2131361881;
			
			// aapt resource value: 0x7f0a005a
			public const int MyMusicTrack = 2131361882;
			
			// aapt resource value: 0x7f0a005b
			public const int MyPlaylists = 2131361883;
			
			// aapt resource value: 0x7f0a005c
			public const int MyPlaylistsList = 2131361884;
			
			// aapt resource value: 0x7f0a005d
			public const int NewsItem = 2131361885;
			
			// aapt resource value: 0x7f0a005e
			public const int NoSearch = 2131361886;
			
			// aapt resource value: 0x7f0a005f
			public const int NoSearchResults = 2131361887;
			
			// aapt resource value: 0x7f0a0060
			public const int Notification = 2131361888;
			
			// aapt resource value: 0x7f0a0061
			public const int notification_action = 2131361889;
			
			// aapt resource value: 0x7f0a0062
			public const int notification_action_tombstone = 2131361890;
			
			// aapt resource value: 0x7f0a0063
			public const int notification_media_action = 2131361891;
			
			// aapt resource value: 0x7f0a0064
			public const int notification_media_cancel_action = 2131361892;
			
			// aapt resource value: 0x7f0a0065
			public const int notification_template_big_media = 2131361893;
			
			// aapt resource value: 0x7f0a0066
			public const int notification_template_big_media_custom = 2131361894;
			
			// aapt resource value: 0x7f0a0067
			public const int notification_template_big_media_narrow = 2131361895;
			
			// aapt resource value: 0x7f0a0068
			public const int notification_template_big_media_narrow_custom = 2131361896;
			
			// aapt resource value: 0x7f0a0069
			public const int notification_template_custom_big = 2131361897;
			
			// aapt resource value: 0x7f0a006a
			public const int notification_template_icon_group = 2131361898;
			
			// aapt resource value: 0x7f0a006b
			public const int notification_template_lines_media = 2131361899;
			
			// aapt resource value: 0x7f0a006c
			public const int notification_template_media = 2131361900;
			
			// aapt resource value: 0x7f0a006d
			public const int notification_template_media_custom = 2131361901;
			
			// aapt resource value: 0x7f0a006e
			public const int notification_template_part_chronometer = 2131361902;
			
			// aapt resource value: 0x7f0a006f
			public const int notification_template_part_time = 2131361903;
			
			// aapt resource value: 0x7f0a0070
			public const int NoTileSelected = 2131361904;
			
			// aapt resource value: 0x7f0a0071
			public const int NowPlayingFooter = 2131361905;
			
			// aapt resource value: 0x7f0a0072
			public const int NowPlayingFullscreen = 2131361906;
			
			// aapt resource value: 0x7f0a0073
			public const int OAuthLogin = 2131361907;
			
			// aapt resource value: 0x7f0a0074
			public const int Pins = 2131361908;
			
			// aapt resource value: 0x7f0a0075
			public const int PinsEditListItem = 2131361909;
			
			// aapt resource value: 0x7f0a0076
			public const int PinsGridItem = 2131361910;
			
			// aapt resource value: 0x7f0a0077
			public const int PinsSelection = 2131361911;
			
			// aapt resource value: 0x7f0a0078
			public const int PinsSelectionListItem = 2131361912;
			
			// aapt resource value: 0x7f0a0079
			public const int Playlist = 2131361913;
			
			// aapt resource value: 0x7f0a007a
			public const int PlaylistAlbumListItem = 2131361914;
			
			// aapt resource value: 0x7f0a007b
			public const int PlaylistSingleTrackListItem = 2131361915;
			
			// aapt resource value: 0x7f0a007c
			public const int PlaylistTrackListItem = 2131361916;
			
			// aapt resource value: 0x7f0a007d
			public const int Radio = 2131361917;
			
			// aapt resource value: 0x7f0a007e
			public const int Register = 2131361918;
			
			// aapt resource value: 0x7f0a007f
			public const int RequestTicket = 2131361919;
			
			// aapt resource value: 0x7f0a0080
			public const int RequestTicketContent = 2131361920;
			
			// aapt resource value: 0x7f0a0081
			public const int RoomItemListenerItem = 2131361921;
			
			// aapt resource value: 0x7f0a0082
			public const int RoomItemListItem = 2131361922;
			
			// aapt resource value: 0x7f0a0083
			public const int RoomListItem = 2131361923;
			
			// aapt resource value: 0x7f0a0084
			public const int Rooms = 2131361924;
			
			// aapt resource value: 0x7f0a0085
			public const int Search = 2131361925;
			
			// aapt resource value: 0x7f0a0086
			public const int SearchUnavailable = 2131361926;
			
			// aapt resource value: 0x7f0a0087
			public const int select_dialog_item_material = 2131361927;
			
			// aapt resource value: 0x7f0a0088
			public const int select_dialog_multichoice_material = 2131361928;
			
			// aapt resource value: 0x7f0a0089
			public const int select_dialog_singlechoice_material = 2131361929;
			
			// aapt resource value: 0x7f0a008a
			public const int SettingsAppTab = 2131361930;
			
			// aapt resource value: 0x7f0a008b
			public const int SettingsPeldevioLabsTab = 2131361931;
			
			// aapt resource value: 0x7f0a008c
			public const int SettingsMediaEndpointsTab = 2131361932;
			
			// aapt resource value: 0x7f0a008d
			public const int SettingsPrivacyTab = 2131361933;
			
			// aapt resource value: 0x7f0a008e
			public const int SettingsTabbed = 2131361934;
			
			// aapt resource value: 0x7f0a008f
			public const int ShowUpdateView = 2131361935;
			
			// aapt resource value: 0x7f0a0090
			public const int SimpleHeader = 2131361936;
			
			// aapt resource value: 0x7f0a0091
			public const int SimpleHeaderTrack = 2131361937;
			
			// aapt resource value: 0x7f0a0092
			public const int SimpleHeaderWithActionsTrack = 2131361938;
			
			// aapt resource value: 0x7f0a0093
			public const int SimpleHeaderWithArtworkTrack = 2131361939;
			
			// aapt resource value: 0x7f0a0094
			public const int SimpleSpinner = 2131361940;
			
			// aapt resource value: 0x7f0a0095
			public const int Splash = 2131361941;
			
			// aapt resource value: 0x7f0a0096
			public const int Spotify = 2131361942;
			
			// aapt resource value: 0x7f0a0097
			public const int StreamingServiceSettings = 2131361943;
			
			// aapt resource value: 0x7f0a0098
			public const int SubmitTicket = 2131361944;
			
			// aapt resource value: 0x7f0a0099
			public const int SubnetSpinner = 2131361945;
			
			// aapt resource value: 0x7f0a009a
			public const int SubnetSpinnerItem = 2131361946;
			
			// aapt resource value: 0x7f0a009b
			public const int support_simple_spinner_dropdown_item = 2131361947;
			
			// aapt resource value: 0x7f0a009c
			public const int Tabs = 2131361948;
			
			// aapt resource value: 0x7f0a009d
			public const int TicketCreated = 2131361949;
			
			// aapt resource value: 0x7f0a009e
			public const int TileNotImplemented = 2131361950;
			
			// aapt resource value: 0x7f0a009f
			public const int tooltip = 2131361951;
			
			// aapt resource value: 0x7f0a00a0
			public const int TrackInformation = 2131361952;
			
			// aapt resource value: 0x7f0a00a1
			public const int TrackListItem = 2131361953;
			
			// aapt resource value: 0x7f0a00a2
			public const int TransportControls = 2131361954;
			
			// aapt resource value: 0x7f0a00a3
			public const int TransportControlsFooter = 2131361955;
			
			// aapt resource value: 0x7f0a00a4
			public const int TuneInPassword = 2131361956;
			
			// aapt resource value: 0x7f0a00a5
			public const int Unsupported = 2131361957;
			
			// aapt resource value: 0x7f0a00a6
			public const int Volume = 2131361958;
			
			// aapt resource value: 0x7f0a00a7
			public const int VolumeControlFooter = 2131361959;
			
			// aapt resource value: 0x7f0a00a8
			public const int VolumeListItem = 2131361960;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Menu {
			
			// aapt resource value: 0x7f0b0000
			public const int editplaylist_cab_menu = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int main_menu = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int mymusic_cab_menu = 2131427330;
			
			// aapt resource value: 0x7f0b0003
			public const int nowplaying_menu = 2131427331;
			
			// aapt resource value: 0x7f0b0004
			public const int playlist_cab_menu = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public const int playlist_menu = 2131427333;
			
			// aapt resource value: 0x7f0b0006
			public const int rooms_menu = 2131427334;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
	}
}
#pragma warning restore 1591
