/*
 * Holds the program's interface and report strings in French and English, and hands out one
 * language's table on request. Each table maps a text key to its display string, and the two
 * tables carry the same set of keys. Both tables are built once, when the class is first used, and
 * kept in a static lookup keyed by language code; GetTerms only reads that lookup. Some strings
 * hold double-brace tokens such as {{factor}} or {{poids}} {{unit}}, bold tags and \n line breaks.
 * These are returned untouched, so any substitution or rendering is left to the caller.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Being static, the class keeps one shared set of tables for the whole process, and no instance
/// has to be created before calling GetTerms.
/// </summary>
public static class InternalTranslationTerms
{
	/// <summary>
	/// Maps a language code to its string table. The initializer calls the fr and en getters once,
	/// during type initialization, so each table is built a single time and the same instances are
	/// handed out afterwards. Because fr and en are properties rather than fields, their
	/// declaration order does not matter here, whereas a static field declared below this one would
	/// still be null at this point. A duplicate key in any of the initializers makes Add throw
	/// while the type initializes. That surfaces as a TypeInitializationException on first use and
	/// leaves the class unusable for the rest of the run.
	/// </summary>
	static Dictionary<string, Dictionary<string, string>> terms = new Dictionary<string, Dictionary<string, string>>
	{
			{ "fr",fr },
			{ "en",en },
	};

	/// <summary>
	/// Returns the table for a language code such as "fr" or "en". Matching uses the default string
	/// comparer, so it is exact and case-sensitive: "FR" or "fr-FR" find nothing. An unknown code
	/// yields an empty dictionary rather than the English table, so every key lookup on it fails
	/// and the caller has to handle missing keys. A null code makes ContainsKey throw
	/// ArgumentNullException. For a known code the stored instance itself is returned, so any entry
	/// a caller adds or changes is seen by every later caller for that language.
	/// </summary>
	public static Dictionary<string, string> GetTerms(string lg)
	{
		// Checking ContainsKey first avoids the KeyNotFoundException that the indexer would throw
		// on an unknown code. The empty dictionary in the else branch is new on each call, so
		// changes made to it are never kept.
		if (terms.ContainsKey(lg)) return terms[lg];
		else return new Dictionary<string, string>();
	}

	/// <summary>
	/// French table. The getter builds a new dictionary on every read, but it is private and read
	/// only by the terms initializer, so it runs once per process.
	/// </summary>
	private static Dictionary<string, string> fr
	{
		get
		{
			// Entries go in through Add, one per pair. Callers must spell a key exactly as it is
			// written here, and renaming a key here without renaming it in the English table and
			// wherever it is looked up breaks that lookup.
			return new Dictionary<string, string>
			{
				//HUD TIMERS
				{ "elapsed_time", "Temps écoulé" },
				{ "remaining_time", "Temps restant" },

				//HUD BUTTONS
				{ "quit_button_label", "QUITTER" },
				{ "start_button_label", "COMMENCER" },
				{ "pause_button_label", "PAUSE" },

				{ "advancedSettings_hide", "Non" },
				{ "advancedSettings_show", "Voir" },

				//PARAMETERS - PLATFORMS
				{ "section_centerofpressure", "Centre de pression" },
				{ "section_platformmovement", "Plateau dynamique" },

				//PARAMETERS - DEVICES
				{ "device_control_panel", "Panneau de contrôle" },
				{ "device_control_panel_label", "Périphériques Solvira" },

				{ "device_forceplate_weight", "Poids : {{poids}} {{unit}}" },
				{ "device_forceplate_weight_hidden", "Poids : Masqué" },
				{ "device_forceplate_weight_notStarted", "Poids : Non detecté" },
				{ "device_forceplate_tare", "Tare" },

				{ "device_staticvr", "StaticVR" },
				{ "device_motionvr", "MotionVR" },
				{ "device_motionvrplus", "MotionVR+" },

				{ "device_state", "État" },
				{ "device_state_global", "État global" },
				{ "device_state_forceplate", "Plateforme de force" },
				{ "device_state_dynamicplatform", "Plateforme dynamique" },
				{ "device_state_surgeplatform", "Sytème de translation" },

				{ "device_usage_disabled", "Désactivé" },
				{ "device_usage_optionnal", "Optionnel" },
				{ "device_usage_required", "Obligatoire" },

				{ "state_disconnected", "Non connecté" },
				{ "state_connected", "En attente" },
				{ "state_started", "Connecté" },

				{"device_collapse","Réduire" },
				{ "device_factor_amplitude", "Amplitude de mouvement : {{factor}}%" },
				{ "device_factor_global", "Global : {{factor}}%" },
				{ "device_factor_front", "Avant : {{factor}}%" },
				{ "device_factor_rear", "Arrière : {{factor}}%" },
				{ "device_factor_left", "Gauche : {{factor}}%" },
				{ "device_factor_right", "Droite : {{factor}}%" },
				{ "device_factor_top", "Haut : {{factor}}%" },
				{ "device_factor_bottom", "Bas : {{factor}}%" },
				{ "device_control_manual", "Contrôle manuel" },
				{ "device_control_flexible", "Mode souple" },
				{ "emergency_stop_button", "Blocage mouvement" },

				{ "server_connection", "Connection au serveur local :" },
				{ "server_locating_process", "Recherche du serveur local..." },
				{ "server_connection_pending", "Connection au serveur..." },
				{ "server_connection_error", "Erreur de connection !" },
				{ "server_connection_sucess", "Connection réussie !" },
				{ "server_connection_popup", "<b>Localisation des périphériques en cours,</b>\nmerci de patienter quelques instants."},

				//POPUP CONNECTION
				{ "device_popup_connection_forceplate_header", "Plateformes de force non-connectées" },
				{ "device_popup_connection_dynamic_header", "Plateforme dynamique non-connecté" },
				{ "device_popup_connection_surge_header", "Système de translation non-connecté" },
				
				{ "device_popup_connection_forceplate", "Attention : <b>les plateformes de forces</b> requises pour ce module ne sont pas détectées." },
				{ "device_popup_connection_forceplate_check", "Veuillez vérifier que la connection USB est bien établie pour chacunes des plateformes." },

				{ "device_popup_connection_dynamic", "Attention : <b>la plateforme dynamique</b> requise pour ce module n'est pas détectée." },
				{ "device_popup_connection_dynamic_check", "Veuillez vérifier que la connection USB est bien établie." },

				{ "device_popup_connection_surge", "Attention : <b>le système de translation</b> requis pour ce module n'est pas détecté." },
				{ "device_popup_connection_surge_check", "Veuillez vérifier que la connection USB est bien établie." },

				{ "device_popup_connection_surge_header_init", "Système de translation en cours d'initialisation" },
				{ "device_popup_connection_surge_init", "Attention : <b>le système de translation</b> requis pour ce module est en cours d'initialisation." },
				{ "device_popup_connection_surge_wait_init", "Veuillez patienter jusqu'à la fin de l'initialisation." },

				{ "device_popup_tare_header", "Incohérance de poids détectée" },
				{ "device_popup_tare_core", "Le poids détecté semble incohérent.<b>\nVeuillez faire descendre le patient</b> puis tarer les plateformes à vide." },
				{ "device_popup_tare_button", "Personne ne se trouve sur les plateformes, tarer." },

				{ "device_popup_emergency_header", "Blocage mouvement activé" },
				{ "device_popup_emergency_core", "Le blocage du mouvement de la plateforme a été activé. La plateforme sera figée jusqu'à la fermeture du logiciel." },
				{ "device_popup_emergency_move", "<b>Veuillez déclancher l'arrêt d'urgence de la machine</b> avant de sécuriser votre patient ou d'éteindre le système." },
				{ "device_popup_emergency_quit", "Mon patient est sécurisé. Fermer l'application." },


				//POSTUROGRAPHIC REPORT
				{ "posturographic_report_title", "Rapport de posturographie" },

				{ "posturographic_report_fft_graph_title", "Amplitude (mm) en fonction de la fréquence d'oscillation (Hz)" },
				{ "posturographic_report_fft_graph_vertical_axis","Amplitude (mm)" },
				{ "posturographic_report_fft_graph_horizontal_axis","Oscillations (Hz)" },

				{ "posturographic_report_stato_graph_title", "Statokinésigramme" },

				{ "posturographic_report_duration", "Durée" },
				{ "posturographic_report_sampling", "Échantillonage" },

				{ "posturographic_report_cop", "Centre de pression" },
				{ "posturographic_report_avg_x", "X Moyen : ML" },
				{ "posturographic_report_avg_y", "Y Moyen : AP" },

				{ "posturographic_report_speed", "Vitesse" },
				{ "posturographic_report_angularSpeed", "Oscillations" },
				{ "posturographic_report_frequency", "Fréquence)" },

				{ "posturographic_report_ellipse", "Ellipse de confiance" },
				{ "posturographic_report_surface", "Surface" },
				{ "posturographic_report_amplitude_x", "Amplitude X : ML" },
				{ "posturographic_report_amplitude_y", "Amplitude Y : AP" },
			};
		}
	}

	/// <summary>
	/// English table, built the same way as fr and read only by the terms initializer. Its keys
	/// match the French table one for one, so a caller that switches language finds the same keys.
	/// A key added to only one table will be missing in the other language.
	/// </summary>
	private static Dictionary<string, string> en
	{
		get
		{
			// Values keep the same placeholder tokens as their French counterparts. For example,
			// "Global: {{factor}}%" reads "Global: 80%" once {{factor}} is replaced with 80, and
			// "Weight : {{poids}} {{unit}}" needs both tokens replaced before display.
			return new Dictionary<string, string>
			{
				//HUD TIMERS
				{ "elapsed_time", "Elapsed time" },
				{ "remaining_time", "Remaining time" },

				//HUD BUTTONS
				{ "quit_button_label", "QUIT" },
				{ "start_button_label", "START" },
				{ "pause_button_label", "PAUSE" },

				{ "advancedSettings_hide", "Hide" },
				{ "advancedSettings_show", "Show" },

				//PARAMETERS - PLATFORMS
				{ "section_centerofpressure", "Center of pressure" },
				{ "section_platformmovement", "Dynamic platform" },

				//PARAMETERS - DEVICES
				{ "device_control_panel", "Control panel" },
				{ "device_control_panel_label", "Solvira devices" },

				{ "device_forceplate_weight", "Weight : {{poids}} {{unit}}" },
				{ "device_forceplate_weight_hidden", "Weight : Hidden" },
				{ "device_forceplate_weight_notStarted", "Weight : Not detected" },
				{ "device_forceplate_tare", "Zero-reset" },

				{ "device_staticvr", "StaticVR" },
				{ "device_motionvr", "MotionVR" },
				{ "device_motionvrplus", "MotionVR+" },

				{ "device_state", "State" },
				{ "device_state_global", "Global state" },
				{ "device_state_forceplate", "Forceplate" },
				{ "device_state_dynamicplatform", "Dynamic platform" },
				{ "device_state_surgeplatform", "Surge system" },

				{ "device_usage_disabled", "Disabled" },
				{ "device_usage_optionnal", "Optional" },
				{ "device_usage_required", "Required" },

				{ "state_disconnected", "Not connected" },
				{ "state_connected", "Waiting" },
				{ "state_started", "Connected" },

				{ "device_collapse", "Collapse" },
				{ "device_factor_amplitude", "Movement amplitude: {{factor}}%" },
				{ "device_factor_global", "Global: {{factor}}%" },
				{ "device_factor_front", "Front: {{factor}}%" },
				{ "device_factor_rear", "Rear: {{factor}}%" },
				{ "device_factor_left", "Left: {{factor}}%" },
				{ "device_factor_right", "Right: {{factor}}%" },
				{ "device_factor_top", "Top: {{factor}}%" },
				{ "device_factor_bottom", "Bottom: {{factor}}%" },
				{ "device_control_manual", "Manual control" },
				{ "device_control_flexible", "Flexible mode" },
				{ "emergency_stop_button", "Movement lock" },

				{ "server_connection", "Connection to the local server:" },
				{ "server_locating_process", "Searching for the local server..." },
				{ "server_connection_pending", "Connection to the server..."},
				{ "server_connection_error", "Connection failure !" },
				{ "server_connection_sucess", "Connection successful !" },
				{ "server_connection_popup", "<b>Devices location in progress,</b>\nplease wait a few moments." },

				//POPUP CONNECTION
				{ "device_popup_connection_forceplate_header", "Forceplate not connected" },
				{ "device_popup_connection_dynamic_header", "Dynamic platform not connected" },
				{ "device_popup_connection_surge_header", "Surge system not connected" },
				
				{ "device_popup_connection_forceplate", "Warning: <b>the forceplates</b> required for this module are not detected." },
				{ "device_popup_connection_forceplate_check", "Please check that the USB connection is properly established for each platform." },

				{ "device_popup_connection_dynamic", "Warning: <b>the dynamic platform</b> required for this module is not detected." },
				{ "device_popup_connection_dynamic_check", "Please check that the USB connection has been established." },

				{ "device_popup_connection_surge", "Warning: <b>the surge system</b> required for this module is not detected." },
				{ "device_popup_connection_surge_check", "Please check that the USB connection has been established." },

				{ "device_popup_connection_surge_header_init", "Surge system initializing" },
				{ "device_popup_connection_surge_init", "Warning: <b>the surge system</b> required for this module is initializing." },
				{ "device_popup_connection_surge_wait_init", "Please wait until the platform is initialized." },


				{ "device_popup_tare_header", "Weight inconsistency detected" },
				{ "device_popup_tare_core", "The weight detected seems inconsistent.<b>Please lower the patient</b> then zero-reset the platforms without to patient on them." },
				{ "device_popup_tare_button", "Nobody is on the platforms, zero-reset." },

				{ "device_popup_emergency_header", "Movement lock activated" },
				{ "device_popup_emergency_core", "The platform's movement lock has been activated. The platform will be frozen until the software is closed." },
				{ "device_popup_emergency_move", "<b>Please initiate the machine's emergency stop</b> before securing your patient or switching off the system." },
				{ "device_popup_emergency_quit", "My patient is secured. Close the application." },

				//POSTUROGRAPHIC REPORT
				{ "posturographic_report_title", "Posturography report" },

				{ "posturographic_report_fft_graph_title", "Range of motion (mm) in function of the oscillation frequency (Hz)" },
				{ "posturographic_report_fft_graph_vertical_axis", "Range of motion (mm)" },
				{ "posturographic_report_fft_graph_horizontal_axis", "Oscillations (Hz)" },

				{ "posturographic_report_stato_graph_title", "Statokinesigram" },

				{ "posturographic_report_duration", "Duration" },
				{ "posturographic_report_sampling", "Sampling" },

				{ "posturographic_report_cop", "Center of pressure" },
				{ "posturographic_report_avg_x", "Average X : ML" },
				{ "posturographic_report_avg_y", "Average Y : AP" },

				{ "posturographic_report_speed", "Speed" },
				{ "posturographic_report_angularSpeed", "Oscillations" },
				{ "posturographic_report_frequency", "Frequency" },

				{ "posturographic_report_ellipse", "Confidence ellipse" },
				{ "posturographic_report_surface", "Surface" },
				{ "posturographic_report_amplitude_x", "X Amplitude : ML" },
				{ "posturographic_report_amplitude_y", "Y Amplitude : AP" },
			};
		}
	}
}
