#pragma warning disable 1591

namespace KazooAndroid {
	public partial class Resource {

		public partial class String {
			
			static String() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
			
			public const int abc_action_bar_home_description = 2131492925;
			
			public const int abc_action_bar_up_description = 2131492926;
			
			public const int abc_action_menu_overflow_description = 2131492927;
			
			public const int abc_action_mode_done = 2131492928;
			
			public const int abc_activity_chooser_view_see_all = 2131492929;
			
			public const int abc_activitychooserview_choose_application = 2131492930;
			
			public const int abc_capital_off = 2131492931;
			
			public const int abc_capital_on = 2131492932;
			
			public const int abc_font_family_body_1_material = 2131492933;
			
			public const int abc_font_family_body_2_material = 2131492934;
			
			public const int abc_font_family_button_material = 2131492935;
			
			public const int abc_font_family_caption_material = 2131492936;
			
			public const int abc_font_family_display_1_material = 2131492937;
			
			public const int abc_font_family_display_2_material = 2131492938;
			
			public const int abc_font_family_display_3_material = 2131492939;
			
			public const int abc_font_family_display_4_material = 2131492940;
			
			public const int abc_font_family_headline_material = 2131492941;
			
			public const int abc_font_family_menu_material = 2131492942;
			
			public const int abc_font_family_subhead_material = 2131492943;
			
			public const int abc_font_family_title_material = 2131492944;
			
			public const int abc_search_hint = 2131492945;
			
			public const int abc_searchview_description_clear = 2131492946;
			
			public const int abc_searchview_description_query = 2131492947;
			
			public const int abc_searchview_description_search = 2131492948;
			
			public const int abc_searchview_description_submit = 2131492949;
			
			public const int abc_searchview_description_voice = 2131492950;
			
			public const int abc_shareactionprovider_share_with = 2131492951;
			
			public const int abc_shareactionprovider_share_with_application = 2131492952;
			
			public const int abc_toolbar_collapse_description = 2131492953;
			
			public const int AccountLinkedFailed = 2131492864;
			
			public const int AccountLinkedSuccess = 2131492865;
			
			public const int action_addto = 2131492954;
			
			public const int action_associate = 2131492955;
			
			public const int action_create_enhancement_ticket = 2131492956;
			
			public const int action_create_problem_ticket = 2131492957;
			
			public const int action_delete = 2131492958;
			
			public const int action_disassociate = 2131492959;
			
			public const int action_favourite = 2131492960;
			
			public const int action_group = 2131492961;
			
			public const int action_info = 2131492962;
			
			public const int action_logout = 2131492963;
			
			public const int action_more = 2131492964;
			
			public const int action_pin = 2131492965;
			
			public const int action_play_later = 2131492966;
			
			public const int action_play_next = 2131492967;
			
			public const int action_play_now = 2131492968;
			
			public const int action_playlist = 2131492969;
			
			public const int action_refresh = 2131492970;
			
			public const int action_register = 2131492971;
			
			public const int action_repeat = 2131492972;
			
			public const int action_repeat_off = 2131492973;
			
			public const int action_repeat_on = 2131492974;
			
			public const int action_request_ticket = 2131492975;
			
			public const int action_rooms = 2131492976;
			
			public const int action_root = 2131492977;
			
			public const int action_search = 2131492978;
			
			public const int action_settings = 2131492979;
			
			public const int action_shuffle = 2131492980;
			
			public const int action_shuffle_off = 2131492981;
			
			public const int action_shuffle_on = 2131492982;
			
			public const int action_standby_all = 2131492983;
			
			public const int action_submit_ticket = 2131492984;
			
			public const int action_submit_ticket_finished = 2131492985;
			
			public const int action_ticket_created = 2131492986;
			
			public const int action_tunein_password = 2131492987;
			
			public const int action_unfavourite = 2131492988;
			
			public const int amazonstore = 2131492989;
			
			public const int androidstore = 2131492990;
			
			public const int AndroidVersion = 2131492866;
			
			public const int app_settings = 2131492991;
			
			public const int appbar_scrolling_view_behavior = 2131492992;
			
			public const int AppendDsTrackFailed = 2131492867;
			
			public const int AppendDsTracksSuccess = 2131492869;
			
			public const int AppendDsTrackSuccess = 2131492868;
			
			public const int AppendPlaylistTracksSuccess = 2131492871;
			
			public const int AppendPlaylistTrackSuccess = 2131492870;
			
			public const int ApplicationName = 2131492872;
			
			public const int ApplicationVersion = 2131492873;
			
			public const int AssociateDeviceFailed = 2131492874;
			
			public const int AssociateDeviceSuccess = 2131492875;
			
			public const int associated_with_another_user_account = 2131492994;
			
			public const int bottom_sheet_behavior = 2131492995;
			
			public const int browse_auto = 2131492996;
			
			public const int browse_grid = 2131492997;
			
			public const int browse_list = 2131492998;
			
			public const int cancel = 2131492999;
			
			public const int character_counter_pattern = 2131493000;
			
			public const int cloud_login = 2131493001;
			
			public const int cloud_logout = 2131493002;
			
			public const int CollectingTracks = 2131492876;
			
			public const int CreatePlaylistFailed = 2131492877;
			
			public const int CreatePlaylistSuccess = 2131492878;
			
			public const int CreatePlaylistTracksSuccess = 2131492880;
			
			public const int CreatePlaylistTrackSuccess = 2131492879;
			
			public const int create_enhancement_ticket = 2131493003;
			
			public const int create_problem_ticket = 2131493004;
			
			public const int create_ticket_comments = 2131493005;
			
			public const int create_ticket_email = 2131493006;
			
			public const int create_ticket_forename = 2131493007;
			
			public const int create_ticket_surname = 2131493008;
			
			public const int default_login_details = 2131493009;
			
			public const int DeleteAllDsTracksSuccess = 2131492881;
			
			public const int DeleteDsTrackFailed = 2131492882;
			
			public const int DeleteDsTracksFailed = 2131492884;
			
			public const int DeleteDsTracksSuccess = 2131492885;
			
			public const int DeleteDsTrackSuccess = 2131492883;
			
			public const int DeletePlaylistFailed = 2131492886;
			
			public const int DeletePlaylistSuccess = 2131492887;
			
			public const int DeviceUpdateFailed = 2131492888;
			
			public const int DeviceUpdateNotification = 2131492889;
			
			public const int DeviceUpdatesDescription = 2131492892;
			
			public const int DeviceUpdateSuccess = 2131492890;
			
			public const int DeviceUpdates_NewFirmware_Available = 2131492891;
			
			public const int device_updates_all_systems_unsupported_konfig_prompt = 2131493010;
			
			public const int device_updates_pre_davaar_80_konfig_prompt = 2131493011;
			
			public const int device_updates_progress_failed = 2131493012;
			
			public const int device_updates_progress_success = 2131493013;
			
			public const int device_updates_progress_updating = 2131493014;
			
			public const int device_updates_update_all_busy = 2131493015;
			
			public const int device_updates_update_all_normal = 2131493016;
			
			public const int disabled_header_text = 2131493017;
			
			public const int DisassociateDeviceFailed = 2131492893;
			
			public const int DisassociateDeviceSuccess = 2131492894;
			
			public const int drawer_close = 2131493018;
			
			public const int drawer_open = 2131493019;
			
			public const int email = 2131493020;
			
			public const int empty = 2131493021;
			
			public const int empty_playlist = 2131493022;
			
			public const int endpoint_error = 2131493023;
			
			public const int enter_search = 2131493024;
			
			public const int error_header_text = 2131493025;
			
			public const int ExaktUpdatesAvailable = 2131492895;
			
			public const int exclusive_playlists = 2131493026;
			
			public const int FavouritedMultipleSuccess = 2131492896;
			
			public const int FavouritedSingleSuccess = 2131492897;
			
			public const int favourites = 2131493027;
			
			public const int feed_override = 2131493028;
			
			public const int feed_override_comment = 2131493029;
			
			public const int GetCloudUserInfoFailed = 2131492898;
			
			public const int get_started = 2131493030;
			
			public const int group_header_text = 2131493031;
			
			public const int group_subheader_text = 2131493032;
			
			public const int HasLegacyDevices = 2131492899;
			
			public const int hint_comments = 2131493033;
			
			public const int hint_comments_enhancement = 2131493034;
			
			public const int hint_email = 2131493035;
			
			public const int hint_forename = 2131493036;
			
			public const int hint_surname = 2131493037;
			
			public const int information = 2131493072;
			
			public const int info_album = 2131493038;
			
			public const int info_album_artist = 2131493039;
			
			public const int info_album_artwork_codec = 2131493040;
			
			public const int info_album_artwork_filename = 2131493041;
			
			public const int info_album_discs = 2131493042;
			
			public const int info_album_genre = 2131493043;
			
			public const int info_album_title = 2131493044;
			
			public const int info_album_year = 2131493045;
			
			public const int info_artist = 2131493046;
			
			public const int info_artwork = 2131493047;
			
			public const int info_availability = 2131493048;
			
			public const int info_bitdepth = 2131493049;
			
			public const int info_bitrate = 2131493050;
			
			public const int info_bpm = 2131493051;
			
			public const int info_channels = 2131493052;
			
			public const int info_codec = 2131493053;
			
			public const int info_composer = 2131493054;
			
			public const int info_conductor = 2131493055;
			
			public const int info_description = 2131493056;
			
			public const int info_disc = 2131493057;
			
			public const int info_duration = 2131493058;
			
			public const int info_genre = 2131493059;
			
			public const int info_grouping = 2131493060;
			
			public const int info_lyrics = 2131493061;
			
			public const int info_playlist_title = 2131493062;
			
			public const int info_sample_rate = 2131493063;
			
			public const int info_schedule = 2131493064;
			
			public const int info_title = 2131493065;
			
			public const int info_track = 2131493066;
			
			public const int info_tracks = 2131493067;
			
			public const int info_type = 2131493068;
			
			public const int info_uri = 2131493069;
			
			public const int info_weight = 2131493070;
			
			public const int info_year = 2131493071;
			
			public const int invalid_password = 2131493073;
			
			public const int KonfigExaktCompatibilityWarning = 2131492900;
			
			public const int label_busy_state_loading = 2131493074;
			
			public const int label_busy_state_local_playlists_unavailable = 2131493075;
			
			public const int label_busy_state_media_server_unavailable = 2131493076;
			
			public const int label_busy_state_multiroom_unavailable = 2131493077;
			
			public const int label_busy_state_no_external_inputs = 2131493078;
			
			public const int label_busy_state_no_rooms_found = 2131493079;
			
			public const int label_busy_state_no_tile_selected = 2131493080;
			
			public const int label_busy_state_no_tiles_available = 2131493081;
			
			public const int label_busy_state_playlist_source_unavailable = 2131493082;
			
			public const int label_busy_state_radio_source_unavailable = 2131493083;
			
			public const int label_busy_state_selected_room_unavailable = 2131493084;
			
			public const int label_busy_state_single_source_unavailable = 2131493085;
			
			public const int label_busy_state_streaming_service_unavailable = 2131493086;
			
			public const int label_error_submitting_ticket = 2131493087;
			
			public const int label_request_ticket_not_available = 2131493088;
			
			public const int label_ticket_created = 2131493089;
			
			public const int label_ticket_created_enhancement = 2131493090;
			
			public const int label_type_of_ticket = 2131493091;
			
			public const int label_waiting_for_room = 2131493092;
			
			public const int label_waiting_for_rooms = 2131493093;
			
			public const int library_name = 2131493094;
			
			public const int local_albums = 2131493095;
			
			public const int local_playlists = 2131493096;
			
			public const int local_tracks = 2131493097;
			
			public const int logging_out = 2131493098;
			
			public const int login = 2131493099;
			
			public const int login_header_text = 2131493100;
			
			public const int logout = 2131493101;
			
			public const int MasterVolume = 2131492901;
			
			public const int media_default_text = 2131493102;
			
			public const int media_endpoint_browseview = 2131493103;
			
			public const int media_server_unavailable = 2131493104;
			
			public const int mediaendpoints_none_found = 2131493105;
			
			public const int mediaservers = 2131493106;
			
			public const int minus = 2131493107;
			
			public const int moment_a_day_ago = 2131493108;
			
			public const int moment_a_minute_ago = 2131493109;
			
			public const int moment_a_month_ago = 2131493110;
			
			public const int moment_a_year_ago = 2131493111;
			
			public const int moment_an_hour_ago = 2131493112;
			
			public const int moment_days_ago = 2131493113;
			
			public const int moment_hours_ago = 2131493114;
			
			public const int moment_minutes_ago = 2131493115;
			
			public const int moment_months_ago = 2131493116;
			
			public const int moment_seconds_ago = 2131493117;
			
			public const int moment_years_ago = 2131493118;
			
			public const int more_info = 2131493119;
			
			public const int my_albums = 2131493120;
			
			public const int my_artists = 2131493121;
			
			public const int my_playlists = 2131493122;
			
			public const int my_tracks = 2131493123;
			
			public const int network_refresh = 2131493124;
			
			public const int new_albums = 2131493125;
			
			public const int new_playlist = 2131493126;
			
			public const int new_playlists = 2131493127;
			
			public const int new_tracks = 2131493128;
			
			public const int no = 2131493129;
			
			public const int NoSystemsFound = 2131492902;
			
			public const int NoUpdatesFound = 2131492903;
			
			public const int no_cloud_support = 2131493130;
			
			public const int no_device_pins = 2131493131;
			
			public const int no_device_pins_help = 2131493132;
			
			public const int no_devices = 2131493133;
			
			public const int no_search_results = 2131493134;
			
			public const int now_playing_fullscreen = 2131493135;
			
			public const int oauth_login_header_text = 2131493136;
			
			public const int oauth_upgrade_text = 2131493137;
			
			public const int off = 2131493138;
			
			public const int on = 2131493139;
			
			public const int password = 2131493140;
			
			public const int password_toggle_content_description = 2131493141;
			
			public const int path_password_eye = 2131493142;
			
			public const int path_password_eye_mask_strike_through = 2131493143;
			
			public const int path_password_eye_mask_visible = 2131493144;
			
			public const int path_password_strike_through = 2131493145;
			
			public const int PinsDeleteFailure = 2131492904;
			
			public const int PinsInvokeFailure = 2131492905;
			
			public const int PinsSetFailure = 2131492906;
			
			public const int PinsSwapFailure = 2131492907;
			
			public const int pin_shuffle_content = 2131493146;
			
			public const int pin_unset_description = 2131493147;
			
			public const int pins_header_account = 2131493148;
			
			public const int pins_header_device = 2131493149;
			
			public const int pins_unavailable_header_no_room = 2131493150;
			
			public const int pins_unavailable_header_not_supported = 2131493151;
			
			public const int pins_unavailable_message_not_supported = 2131493152;
			
			public const int PlaylistNotAvailable = 2131492908;
			
			public const int PlaylistTitle = 2131492909;
			
			public const int playlist_name = 2131493153;
			
			public const int plus = 2131493154;
			
			public const int press = 2131493155;
			
			public const int privacy = 2131493156;
			
			public const int purchased = 2131493157;
			
			public const int purchased_albums = 2131493158;
			
			public const int purchased_tracks = 2131493159;
			
			public const int Qobuz_BestPicks = 2131492910;
			
			public const int Qobuz_BestSellers = 2131492911;
			
			public const int Qobuz_MostStreamed = 2131492912;
			
			public const int Qobuz_NewReleases = 2131492913;
			
			public const int Qobuz_Playlists = 2131492914;
			
			public const int Qobuz_PressAwards = 2131492915;
			
			public const int Qobuz_Trending = 2131492916;
			
			public const int recommended_albums = 2131493160;
			
			public const int recommended_playlists = 2131493161;
			
			public const int recommended_tracks = 2131493162;
			
			public const int refresh_rooms = 2131493163;
			
			public const int register = 2131493164;
			
			public const int RenamePlaylistFailed = 2131492917;
			
			public const int RenamePlaylistSuccess = 2131492918;
			
			public const int ReorderPlaylistTrackFailed = 2131492919;
			
			public const int replace_pin = 2131493165;
			
			public const int replace_pin_confirmation_body = 2131493166;
			
			public const int request_ticket = 2131493167;
			
			public const int retry = 2131493168;
			
			public const int retry_submit_ticket = 2131493169;
			
			public const int save = 2131493170;
			
			public const int search = 2131493171;
			
			public const int search_menu_title = 2131493172;
			
			public const int search_unavailable = 2131493173;
			
			public const int select_pin = 2131493174;
			
			public const int selected_container_text = 2131493175;
			
			public const int selected_containers_text = 2131493176;
			
			public const int selected_track_text = 2131493177;
			
			public const int selected_tracks_text = 2131493178;
			
			public const int send_anonymous_statistics = 2131493179;
			
			public const int send_anonymous_statistics_disabled = 2131493180;
			
			public const int send_anonymous_statistics_enabled = 2131493181;
			
			public const int send_crash_reports = 2131493182;
			
			public const int send_crash_reports_disabled = 2131493183;
			
			public const int send_crash_reports_enabled = 2131493184;
			
			public const int sender_not_enabled = 2131493185;
			
			public const int SetMix = 2131492920;
			
			public const int SetStation = 2131492921;
			
			public const int settings_header = 2131493186;
			
			public const int settings_subnet_selection = 2131493187;
			
			public const int spotify_get = 2131493188;
			
			public const int spotify_instructions = 2131493189;
			
			public const int spotify_learn_more = 2131493190;
			
			public const int spotify_open = 2131493191;
			
			public const int spotify_subtitle = 2131493192;
			
			public const int spotify_title = 2131493193;
			
			public const int start_search = 2131493194;
			
			public const int status_bar_notification_info_overflow = 2131493195;
			
			public const int SubmitTicketFailed = 2131492922;
			
			public const int submit_ticket = 2131493196;
			
			public const int submit_ticket_finished = 2131493197;
			
			public const int summary_label = 2131493198;
			
			public const int summary_label_enhancement = 2131493199;
			
			public const int tab_albums = 2131493200;
			
			public const int tab_all_tracks = 2131493201;
			
			public const int tab_app_settings = 2131493202;
			
			public const int tab_artists = 2131493203;
			
			public const int tab_books = 2131493204;
			
			public const int tab_categories = 2131493205;
			
			public const int tab_classical = 2131493206;
			
			public const int tab_device_updates = 2131493207;
			
			public const int tab_discover = 2131493208;
			
			public const int tab_genres = 2131493209;
			
			public const int tab_peldevio_labs = 2131493210;
			
			public const int tab_media_servers = 2131493211;
			
			public const int tab_my_lorvonor = 2131493212;
			
			public const int tab_my_qobuz = 2131493213;
			
			public const int tab_my_tidal = 2131493214;
			
			public const int tab_playlists = 2131493215;
			
			public const int tab_podcasts = 2131493216;
			
			public const int tab_privacy = 2131493217;
			
			public const int tab_search_results = 2131493218;
			
			public const int tab_shows = 2131493219;
			
			public const int tab_stations = 2131493220;
			
			public const int tab_stations_showing_artists = 2131493221;
			
			public const int tab_tidal_rising = 2131493222;
			
			public const int tab_tracks = 2131493223;
			
			public const int tab_whatsnew = 2131493224;
			
			public const int tile_inputs = 2131493225;
			
			public const int tile_multiroom = 2131493226;
			
			public const int tile_my_music = 2131493227;
			
			public const int tile_my_playlists = 2131493228;
			
			public const int tile_radio = 2131493229;
			
			public const int top_albums = 2131493230;
			
			public const int top_tracks = 2131493231;
			
			public const int track_unavailable = 2131493232;
			
			public const int tunein_password_summary = 2131493233;
			
			public const int UnFavouritedMultipleSuccess = 2131492923;
			
			public const int UnFavouritedSingleSuccess = 2131492924;
			
			public const int unsupported_header_text = 2131493234;
			
			public const int update_available = 2131493235;
			
			public const int update_changes_text = 2131493236;
			
			public const int update_link = 2131493237;
			
			public const int update_text = 2131493238;
			
			public const int update_title = 2131493239;
			
			public const int user_playlists = 2131493240;
			
			public const int username_label = 2131493241;
			
			public const int various_artists = 2131493242;
			
			public const int verbose_logging = 2131493243;
			
			public const int verbose_logging_warning = 2131493244;
			
			public const int volume = 2131493245;
			
			public const int whats_peldevio_labs = 2131493246;
			
			public const int yes = 2131493247;
			
			public const int zone_group = 2131493248;
		}
	}
}
#pragma warning restore 1591
